/*
 * Reads the recipient-group rows attached to assessment action output emails, either for every
 * email of one assessment action or for one email. Both methods append an inner join to the email
 * table onto the basic select, so a recipient-group row is returned only when its email row
 * exists. They then bind the id and the includeDeleted flag as typed parameters and run the shared
 * select.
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

    internal class AssessmentActionOutputEmailRecipientGroup_server_dataAccess : AssessmentActionOutputEmailRecipientGroup_dataAccess, IAssessmentActionOutputEmailRecipientGroup_dataAccess
    {
        public AssessmentActionOutputEmailRecipientGroup_server_dataAccess(IDataAccess connection)
            : base(connection)
        { }

        public List<AssessmentActionOutputEmailRecipientGroup_rowdata> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
        {
            // The join lets the filter use the email's assessmentActionFk. The includeDeleted test
            // runs in SQL: with 1 every joined row passes, and with 0 a row is returned only when
            // both it and its email have isDeleted = 0, so a live group under a deleted email is
            // dropped.
            string commandText = GetBasicSelect() + $@"
                     INNER JOIN dbo.AssessmentActionOutputEmail aaoe ON {tableNameAlias}.assessmentActionOutputEmailFk = aaoe.id
                     WHERE aaoe.assessmentActionFk = @assessmentActionId
                     AND ( @includeDeleted = 1 OR ( {tableNameAlias}.isDeleted = 0 AND aaoe.isDeleted = 0 ) )";

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@assessmentActionId", DbType.Guid, assessmentActionId);
                command.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);
                return doSelectQuery(command);
            }
        }

        public IList<AssessmentActionOutputEmailRecipientGroup_rowdata> SelectByAssessmentActionOutputEmail(Guid assessmentActionOutputEmailId, bool includeDeleted = false)
        {
            // Uses the same join and deletion rule as SelectByAssessmentAction but keys on the
            // email's own id, so only that one email's groups come back.
            var commandText = GetBasicSelect() + $@"
                     INNER JOIN dbo.AssessmentActionOutputEmail aaoe ON {tableNameAlias}.assessmentActionOutputEmailFk = aaoe.id
                     WHERE aaoe.id = @id
                     AND ( @includeDeleted = 1 OR ( {tableNameAlias}.isDeleted = 0 AND aaoe.isDeleted = 0 ) )";

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@id", DbType.Guid, assessmentActionOutputEmailId);
                command.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);

                return doSelectQuery(command);
            }
        }
    }
}
