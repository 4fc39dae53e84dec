/*
 * Adds a query for the units linked to an assessment action through the AssessmentActionUnit link
 * table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Server.Domain;


namespace Silhouette.DataAccess.Server.Domain
{
    internal class Unit_server_dataAccess : Unit_dataAccess, IUnit_dataAccess
    {
        public Unit_server_dataAccess(IDataAccess dataAccess) : base(dataAccess, null)
        {}

        /// <summary>
        /// Select all in the Unit table associated with the given assessment action.
        /// </summary>
        public IList<Unit_rowdata> SelectForAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
        {
            // When @includeDeleted is 1 the whole deleted check is skipped; otherwise the unit,
            // the link row and the action must each have isDeleted = 0, so deleting only the link
            // hides the unit.
            var cmdText = GetBasicSelect() + @"
                     INNER JOIN AssessmentActionUnit aau ON " + tableNameAlias + @".id = aau.unitFk
                     INNER JOIN AssessmentAction aa ON aau.assessmentActionFk = aa.id
                     WHERE aa.id = @assessmentActionId
                           AND ( @includeDeleted = 1 OR ( " + tableNameAlias + @".isDeleted = 0 AND aau.isDeleted = 0 AND aa.isDeleted = 0 ) )";

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@assessmentActionId", DbType.Guid, assessmentActionId);
                // The flag is bound as a Boolean, so passing true makes @includeDeleted = 1 hold
                // in the SQL.
                command.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);
                return doSelectQuery(command);
            }
        }
    }
}
