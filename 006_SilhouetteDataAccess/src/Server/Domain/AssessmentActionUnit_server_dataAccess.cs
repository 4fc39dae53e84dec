/*
 * Looks up assessment action unit rows by either side of the link: the assessment action or the
 * unit. Each method hands a one-column condition and the includeDeleted flag to the base class's
 * standard select. It then binds the id as a Guid parameter and returns the shared select's rows.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;
    using Silhouette.DataAccess.Framework;

    internal class AssessmentActionUnit_server_dataAccess : AssessmentActionUnit_dataAccess, IAssessmentActionUnit_dataAccess
    {
        public AssessmentActionUnit_server_dataAccess(IDataAccess connection)
            : base(connection)
        { }

        public IList<AssessmentActionUnit_rowdata> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
        {
            // The parameter name in the condition must match the name bound below, or SQL Server
            // rejects the command for an undeclared variable.
            string commandText = GetStandardSelect(includeDeleted, "assessmentActionFk = @assessmentActionId");

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@assessmentActionId", DbType.Guid, assessmentActionId);
                return doSelectQuery(command);
            }
        }

        public IList<AssessmentActionUnit_rowdata> SelectByUnit(Guid unitId, bool includeDeleted = false)
        {
            string commandText = GetStandardSelect(includeDeleted, "unitFk = @unitId");

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@unitId", DbType.Guid, unitId);
                return doSelectQuery(command);
            }
        }
    }
}
