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
    internal class WoundAttributeUserList_server_dataAccess : WoundAttributeUserList_dataAccess, IWoundAttributeUserList_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="connection">The connection to the data access layer</param>
        /// <param name="clock">The clock</param>
        public WoundAttributeUserList_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock) { }

        /// <summary>
        /// Get a list of user lists by it's wound attribute Id
        /// </summary>
        /// <param name="woundAttributeId">The wound attribute identifier</param>
        /// <returns>The list of wound attribute user lists</returns>
        public IReadOnlyList<WoundAttributeUserList_rowdata> GetByWoundAttributeId(Guid woundAttributeId)
        {
            // This query uses the literal table name and SELECT *, unlike the standard select. Any
            // column added to the table must still map in doSelectQuery.
            var cmdText = "SELECT * FROM WoundAttributeUserList WHERE woundAttributeFk = @woundAttributeId and isDeleted = 0";

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@woundAttributeId", DbType.Guid, woundAttributeId);
                return doSelectQuery(command);
            }
        }
        
        /// <summary>
        /// Get a list of user lists by it's assessment Id
        /// </summary>
        /// <param name="assessmentId">The assessment identifier</param>
        /// <returns>The list of wound attribute user lists</returns>
        public IReadOnlyList<WoundAttributeUserList_rowdata> GetByAssessmentId(Guid assessmentId)
        {
            // Here seriesFk on WoundAttribute is matched against the assessment id. Only the
            // user-list row's isDeleted is checked; the wound attribute row's is not.
            var cmdText = "SELECT waul.* from WoundAttributeUserList waul INNER JOIN WoundAttribute wa on wa.id = waul.woundAttributeFk " + 
                          "WHERE wa.seriesFk = @assessmentID and waul.isDeleted = 0";

            using (var command = GetCommand(cmdText))
            {
                // The parameter name's casing matches @assessmentID in the command text.
                command.AddParameterWithValue("@assessmentID", DbType.Guid, assessmentId);
                return doSelectQuery(command);
            }
        }
    }
}
