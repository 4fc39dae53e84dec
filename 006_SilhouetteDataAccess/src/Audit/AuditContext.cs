/*
 * Holds the current audit scope, which is the parent audit log action and its user. It is kept in
 * an AsyncLocal so that it follows the logical call flow across awaits. Create opens a scope, and
 * disposing the object it returns closes it.
 */
using System;
using System.Threading;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Audit
{
    public sealed class AuditContext
    {
        private static readonly AsyncLocal<AuditContext> AuditContextData = new AsyncLocal<AuditContext>();

        private AuditContext(AuditActionContext auditAction, AuditLogUser user)
        {
            AuditAction = auditAction;
            User = user;
        }

        public AuditLogUser User { get; }

        public AuditActionContext AuditAction { get; }

        public static bool InAuditContext => AuditContextData.Value != null;

        public static AuditContext Current => AuditContextData.Value;

        public static IDisposable Create(Guid auditLogActionId, AuditAction action, AuditLogUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Scopes do not nest: calling Create again before the first scope is disposed throws,
            // so callers must dispose one scope before opening another.
            if (InAuditContext)
            {
                throw new InvalidOperationException("Already inside audit context.");
            }

            var auditAction = new AuditActionContext(auditLogActionId, action);
            AuditContextData.Value = new AuditContext(auditAction, user);
            // Disposal sets the slot to null in the current execution context; it does not restore
            // any earlier value.
            return new DisposableAction(() =>
            {
                AuditContextData.Value = null;
            });
        }
    }
}
