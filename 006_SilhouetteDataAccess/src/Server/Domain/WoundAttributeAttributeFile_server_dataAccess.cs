using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///   Centralized Data Access Layer
    /// </summary>
    internal class WoundAttributeAttributeFile_server_dataAccess
        : WoundAttributeAttributeFile_dataAccess, IWoundAttributeAttributeFile_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="connection">The connection to the data access layer</param>
        /// <param name="clock">The clock</param>
        public WoundAttributeAttributeFile_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock) { }

        /// <summary>
        /// Get a list of media by it's wound attribute Id
        /// </summary>
        /// <param name="woundAttributeId">The wound attribute identifier</param>
        /// <returns>The list of wound attribute attribute files</returns>
        public IReadOnlyList<WoundAttributeAttributeFile_rowdata> GetByWoundAttributeId(Guid woundAttributeId)
        {
            // Deleted attachments are always excluded, and no order is applied, so the list comes
            // back in whatever order the database returns.
            var cmdText = GetStandardSelect(false, "woundAttributeFk = @woundAttributeId");

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@woundAttributeId", DbType.Guid, woundAttributeId);
                return doSelectQuery(command);
            }
        }
    }
}
