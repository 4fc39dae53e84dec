/*
 * Resolves the unit id for an audit action's unit; the nullable result allows no unit.
 */
using System;

namespace Silhouette.DataAccess.Audit
{
    public interface IAuditLogActionUnitProvider
    {
        Guid? GetUnitIdForAction(AuditActionUnit actionUnit);
    }
}
