/*
 * Writes and queries audit log entries. Create saves an AuditLogAction stamped with the UTC form
 * of the given instant and filled with client details from the injected provider, then saves a
 * type row that points at it. CreateChildAction adds further type rows, flagged as children, under
 * an existing action id. The count and latest-action methods pass their filters straight to
 * AuditLogAction queries.
 */
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.Licensing.DataTypes;
using Silhouette.Shared.Security;
using System;
using NodaTime;

namespace Silhouette.DataAccess.Repositories
{
    public class AuditRepository : IAuditRepository
    {
        private readonly IAuditLogActionClientDetails clientProvider;

        public AuditRepository(IAuditLogActionClientDetails clientProvider)
        {
            this.clientProvider = clientProvider;
        }

        public AuditLogAction Create(AuditAction action, string description, AuditLogUser user, Instant actionDate, Guid? objectId, Guid? unitId)
        {
            var auditlogaction = AuditLogAction.CreateNew(actionDate.ToDateTimeUtc(), user, objectId, unitId, description);
            // Client details are applied after creation but before Save, so they are stored with
            // the action.
            clientProvider.SetClientDetails(auditlogaction);
            auditlogaction.Save(false);

            // The type row is created after the action is saved and takes its Id. It passes false
            // and no object id, where CreateChildAction passes true and an objectId.
            var auditlogactiontype = AuditLogActionType.CreateNew(action, auditlogaction.Id, false, null);
            auditlogactiontype.Save(false);

            return auditlogaction;
        }

        public void CreateChildAction(Guid auditLogActionId, AuditAction action, Guid objectId)
        {
            var auditlogactiontype = AuditLogActionType.CreateNew(action, auditLogActionId, true, objectId);
            auditlogactiontype.Save(false);
        }

        public int CountActions(AuditAction action, Instant startDate, Instant endDate, MetricImageType imageType, MetricKind metricKind)
        {
            return AuditLogAction.CountForAuditAction(action, startDate, endDate, imageType, metricKind);
        }

        public int CountAssessmentsCreatedWithImaging(Instant startDate, Instant endDate, UsageMetricType metricType)
        {
            return AuditLogAction.CountAssessmentsCreatedWithImaging(startDate, endDate, metricType);
        }

        public int CountAssessmentsCreatedWithFiles(Instant startDate, Instant endDate)
        {
            return AuditLogAction.CountAssessmentsCreatedWithFiles(startDate, endDate);
        }

        public AuditLogAction GetLatestActionForEntity(Guid objectId, AuditAction action)
        {
            return AuditLogAction.GetLatestActionForEntity(objectId, action);
        }
    }
}
