/*
 * Lists the action-type rows of one audit log action by filtering the standard select on
 * auditLogActionFk, with deleted rows excluded by passing false.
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
    using NodaTime;

    internal class AuditLogActionType_server_dataAccess : AuditLogActionType_dataAccess, IAuditLogActionType_dataAccess
    {
        public AuditLogActionType_server_dataAccess(IDataAccess connection, IClock clock = null)
            : base(connection, clock)
        { }

        public IReadOnlyList<AuditLogActionType_rowdata> SelectByAuditLogAction(Guid auditLogActionId)
        {
            // The column is qualified with the table alias, and the parameter name must match the
            // one bound below as a Guid.
            var condition = $@"{tableNameAlias}.auditLogActionFk = @AuditLogActionId";
            string commandText = GetStandardSelect(false, condition);

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@AuditLogActionId", DbType.Guid, auditLogActionId);
                return doSelectQuery(command);
            }
        }
    }
}
