/*
 * Writes a batch of audit log items as new audit log rows. Each row is saved on its own.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
using AuditLog = Silhouette.DataAccess.Domain.AuditLog;

class AuditLog_server_dataAccess : AuditLog_dataAccess, IAuditLog_dataAccess
{
    public AuditLog_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
    {
    }

    public void LogChanges(List<AuditLog.LogItems> items)
    {
        foreach (AuditLog.LogItems item in items)
        {
            string oldValue = item.OldValue;
            string newValue = item.NewValue;

            // The old and new values are cut to their first 1000 characters. Null values stay null
            // because of the ?. check.
            if             (oldValue?.Length                               > 1000)               { oldValue = oldValue.Substring(0,                               1000); }
            if             (newValue?.Length                               > 1000)               { newValue = newValue.Substring(0,                               1000); }

            // When Identity is null, both the staff user id and the client id are stored as null.
            AuditLog log = AuditLog.CreateNew(item.AuditLogControlId, item.ObjectId, item.Identity?.StaffUserId, item.Identity?.ClientId, oldValue, newValue, item.LogDateTime, item.NewValueObjectId);
            // The action link is set only when the item has one; otherwise the row keeps the value
            // CreateNew gave it.
            if( item.AuditLogActionId != null )
            {
                log.Row.auditLogActionFk = item.AuditLogActionId.Value;
            }

            // Saves with logChanges set to false, so writing the log row is not recorded through
            // the change-logging path again.
            log.Save( logChanges: false );
        }
    }
}

}
