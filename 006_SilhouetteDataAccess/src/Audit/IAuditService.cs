/*
 * Records audit actions. BeginAuditScope returns an IDisposable that ends the scope when disposed,
 * and actions and child actions name their object by id.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Audit
{
    public interface IAuditService
    {
        IDisposable BeginAuditScope(AuditActionDetails auditDetails);

        void RecordAuditAction(AuditAction action, Guid objectId, AuditActionUnit auditActionUnit);

        void RecordChildAction(AuditAction action, Guid objectId);
    }
}
