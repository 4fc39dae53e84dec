/*
 * Adds a lookup of the wound state display row for one attribute lookup. The caller's
 * includeDeleted flag and an attributeLookupFk condition build the select, the id is bound as a
 * Guid, and the result is read as one row.
 */
using System;
using System.Data;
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
    internal class WoundStateDisplay_server_dataAccess : WoundStateDisplay_dataAccess, IWoundStateDisplay_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        public WoundStateDisplay_server_dataAccess(IDataAccess connection) : base(connection, null) { }

        /// <summary>
        /// Select by Attribute Lookup Id.
        /// </summary>
        /// <param name="attributeLookupId">Attribute Lookup.id</param>
        public WoundStateDisplay_rowdata SelectByAttributeLookup(Guid attributeLookupId, bool includeDeleted)
        {
            // The parameter placeholder shares the column's name, attributeLookupFk, and the bound
            // name below must match it exactly.
            var cmdText = GetStandardSelect(includeDeleted, "attributeLookupFk = @attributeLookupFk");

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@attributeLookupFk", DbType.Guid, attributeLookupId);
                // doSelectOneQuery is used instead of doSelectQuery, so the caller gets one
                // WoundStateDisplay_rowdata rather than a list.
                return doSelectOneQuery(command);
            }
        }
    }
}
