/*
 * Queries assessment action output email rows in three ways: by owning assessment action, by
 * assessment type through the action table, and by recipient group through the link table. The
 * first hands a where condition to the base class's standard select. The other two append explicit
 * joins to the basic select and apply the includeDeleted flag in SQL to both joined tables. Only
 * the assessment-type query pages its results.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Dapper;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;
    using Silhouette.DataAccess.Framework;

    internal class AssessmentActionOutputEmail_server_dataAccess : AssessmentActionOutputEmail_dataAccess, IAssessmentActionOutputEmail_dataAccess
    {
        public AssessmentActionOutputEmail_server_dataAccess(IDataAccess connection)
            : base(connection)
        { }

        public IList<AssessmentActionOutputEmail_rowdata> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false)
        {
            // Here includeDeleted goes to the standard select instead of being bound as a SQL
            // parameter, since no other table is joined.
            string commandText = GetStandardSelect(includeDeleted, "assessmentActionFk = @assessmentActionId");

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@assessmentActionId", DbType.Guid, assessmentActionId);
                return doSelectQuery(command);
            }
        }

        public IList<AssessmentActionOutputEmail_rowdata> SelectByAssessmentType(Guid assessmentTypeId, int offset, int fetch, bool includeDeleted)
        {
            // Ordering by id gives OFFSET/FETCH a fixed order, and SQL Server accepts OFFSET only
            // after an ORDER BY. For example, offset 20 and fetch 10 return the 21st to 30th
            // matching emails by id.
            var commandText = GetBasicSelect() + $@"
                     INNER JOIN dbo.AssessmentAction aa ON {tableNameAlias}.assessmentActionFk = aa.id
                     WHERE aa.assessmentTypeFk = @assessmentTypeId
                           AND ( @includeDeleted = 1 OR ( {tableNameAlias}.isDeleted = 0 AND aa.isDeleted = 0 ) )
                     ORDER BY {tableNameAlias}.[id]
                     OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY";

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@assessmentTypeId", DbType.Guid, assessmentTypeId);
                command.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);
                command.AddParameterWithValue("@offset", DbType.Int32, offset);
                command.AddParameterWithValue("@fetch", DbType.Int32, fetch);

                return doSelectQuery(command);
            }
        }

        public IList<AssessmentActionOutputEmail_rowdata> SelectByRecipientGroup(Guid recipientGroupId, bool includeDeleted = false)
        {
            // The join runs from the email id to the link table's assessmentActionOutputEmailFk.
            // An email linked to the same group by several live link rows therefore comes back
            // once per link row.
            var commandText = GetBasicSelect() + $@"
                     INNER JOIN dbo.AssessmentActionOutputEmailRecipientGroup g ON {tableNameAlias}.id = g.assessmentActionOutputEmailFk
                     WHERE g.recipientGroupFk = @recipientGroupId
                           AND ( @includeDeleted = 1 OR ( {tableNameAlias}.isDeleted = 0 AND g.isDeleted = 0 ) )";

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@recipientGroupId", DbType.Guid, recipientGroupId);
                command.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);

                return doSelectQuery(command);
            }
        }
    }
}
