/*
 * Adds a lookup of wound state attribute rows by their wound state. The caller's includeDeleted
 * flag goes to GetStandardSelect together with a woundStateFk condition, the id is bound as a
 * Guid, and doSelectQuery returns the list.
 */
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
using Silhouette.DataAccess.Server.Domain;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///   Centralized Data Access Layer
    /// </summary>
    internal class WoundStateAttribute_server_dataAccess : WoundStateAttribute_dataAccess, IWoundStateAttribute_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        public WoundStateAttribute_server_dataAccess(IDataAccess connection) : base(connection, null) { }

        /// <summary>
        /// Select by WoundState Id.
        /// </summary>
        /// <param name="woundStateId">.WoundState.id</param>
        public IList<WoundStateAttribute_rowdata> SelectByWoundState(Guid woundStateId, bool includeDeleted)
        {
            // The condition names @woundStateId, which must match the parameter name bound below.
            var cmdText = GetStandardSelect(includeDeleted, "woundStateFk = @woundStateId");

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@woundStateId", DbType.Guid, woundStateId);
                return doSelectQuery(command);
            }
        }
    }
}
