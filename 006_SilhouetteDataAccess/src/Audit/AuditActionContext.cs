/*
 * Immutable pair of an audit log action id and its action, held by an open audit scope so that
 * child actions can point back to their parent entry.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Audit
{
    public sealed class AuditActionContext
    {
        public AuditActionContext(Guid auditLogActionId, AuditAction action)
        {
            AuditLogActionId = auditLogActionId;
            Action = action;
        }

        public Guid AuditLogActionId { get; }

        public AuditAction Action { get; }
    }
}
