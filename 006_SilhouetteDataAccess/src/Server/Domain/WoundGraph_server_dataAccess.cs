/*
 * Exposes a single query that returns all wound graph rows. The caller's includeDeleted flag goes
 * straight to GetStandardSelect with an empty condition, and no parameters are bound.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Server.Domain;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///   Centralized Data Access Layer
    /// </summary>
    internal class WoundGraph_server_dataAccess : WoundGraph_dataAccess, IWoundGraph_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        public WoundGraph_server_dataAccess(IDataAccess connection) : base(connection, null) { }

        /// <summary>
        /// Select all wounds with their latest states
        /// </summary>
        public List<WoundGraph_rowdata> SelectAllWoundGraph(bool includeDeleted)
        {
            // An empty condition string is passed, so the select is not narrowed by any column
            // apart from what the includeDeleted flag controls.
            var cmdText = GetStandardSelect(includeDeleted, string.Empty);

            using (var command = GetCommand(cmdText))
            {
                return doSelectQuery(command);
            }
        }
    }
}
