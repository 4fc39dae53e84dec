/*
 * Reads assessment action rows for one assessment type, or the actions whose output emails go to a
 * given recipient group. Both append the general ordering string after the filter. The
 * recipient-group query walks two inner joins, from action to email and from email to link row.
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

    internal class AssessmentAction_server_dataAccess : AssessmentAction_dataAccess, IAssessmentAction_dataAccess
    {
        public AssessmentAction_server_dataAccess(IDataAccess connection)
            : base(connection)
        { }

        public List<AssessmentAction_rowdata> SelectByAssessmentType(Guid assessmentTypeId, bool includeDeleted = false)
        {
            // The ordering string is appended after the standard select's filter, so the condition
            // passed in must not carry its own ORDER BY.
            string commandText = GetStandardSelect(includeDeleted, "assessmentTypeFk = @assessmentTypeId") + GetGeneralOrderByString();

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@assessmentTypeId", DbType.Guid, assessmentTypeId);
                return doSelectQuery(command);
            }
        }

        public IList<AssessmentAction_rowdata> SelectByRecipientGroup(Guid recipientGroupId, bool includeDeleted = false)
        {
            // An action appears once per matching email and link row, so an action with two emails
            // sent to the group is returned twice. With includeDeleted false, the action, the
            // email and the link must all have isDeleted = 0.
            var commandText = GetBasicSelect() + $@"
                     INNER JOIN dbo.AssessmentActionOutputEmail e ON {tableNameAlias}.id = e.assessmentActionFk
                     INNER JOIN dbo.AssessmentActionOutputEmailRecipientGroup g ON e.id = g.assessmentActionOutputEmailFk AND g.recipientGroupFk = @recipientGroupId
                     WHERE g.recipientGroupFk = @recipientGroupId
                           AND ( @includeDeleted = 1 OR ({tableNameAlias}.isDeleted = 0 AND e.isDeleted = 0 AND g.isDeleted = 0) )" +
                     GetGeneralOrderByString();

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@recipientGroupId", DbType.Guid, recipientGroupId);
                command.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);

                return doSelectQuery(command);
            }
        }
    }
}
