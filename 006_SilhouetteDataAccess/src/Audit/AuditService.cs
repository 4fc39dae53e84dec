/*
 * Writes audit log entries in three ways. BeginAuditScope stores a parent entry and opens an
 * AuditContext for it, RecordChildAction attaches entries to that open parent, and
 * RecordAuditAction stores a standalone entry. Each stored entry takes its time from the clock
 * unless a date is supplied, and its unit id from the unit provider. The caller must dispose the
 * scope returned by BeginAuditScope before another scope can begin.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Audit
{
    public class AuditService : IAuditService
    {
        private readonly IClock clock;
        private readonly IAuditRepository auditRepository;
        private readonly IAuditLogActionUnitProvider unitProvider;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public AuditService(IAuditRepository auditRepository, IAuditLogActionUnitProvider unitProvider, IClaimsPrincipalProvider claimsPrincipalProvider, IClock clock)
        {
            this.auditRepository = auditRepository ?? throw new ArgumentNullException(nameof(auditRepository));
            this.unitProvider = unitProvider ?? throw new ArgumentNullException(nameof(unitProvider));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        public IDisposable BeginAuditScope(AuditActionDetails auditDetails)
        {
            // The open-scope check runs before the null check, so an open scope throws
            // InvalidOperationException even when auditDetails is null.
            if (AuditContext.InAuditContext)
            {
                throw new InvalidOperationException("Cannot begin an audit scope as one is already present.");
            }
            if (auditDetails == null)
            {
                throw new ArgumentNullException(nameof(auditDetails));
            }

            // A user set on the details takes precedence over the user taken from the current
            // claims principal.
            var user = auditDetails.User ?? claimsPrincipalProvider.CurrentClaimsPrincipal.GetAuditLogUser();
            // The parent row is written before the context exists, so its id is available to child
            // actions. If this write throws, no scope is opened.
            var auditLogAction = CreateAuditLogAction(
                                                      auditDetails.Action,
                                                      auditDetails.Description,
                                                      auditDetails.ObjectId,
                                                      auditDetails.AuditActionUnit,
                                                      user,
                                                      auditDetails.ActionDate);

            return AuditContext.Create(auditLogAction.Id, auditDetails.Action, user);
        }

        public void RecordAuditAction(AuditAction action, Guid objectId, AuditActionUnit auditActionUnit)
        {
            var user = claimsPrincipalProvider.CurrentClaimsPrincipal.GetAuditLogUser();
            // Standalone entries have no description and use the current time. They neither need
            // nor affect an open scope.
            CreateAuditLogAction(action, null, objectId, auditActionUnit, user);
        }

        public void RecordChildAction(AuditAction action, Guid objectId)
        {
            if (!AuditContext.InAuditContext)
            {
                throw new InvalidOperationException("Must be in an audit context.");
            }

            // Child rows are linked to their parent through the id captured when the scope began.
            auditRepository.CreateChildAction(AuditContext.Current.AuditAction.AuditLogActionId, action, objectId);
        }

        private AuditLogAction CreateAuditLogAction(
                                                    AuditAction action,
                                                    string description,
                                                    Guid objectId,
                                                    AuditActionUnit actionUnit,
                                                    AuditLogUser user,
                                                    Instant? actionDate = null)
        {
            var utcNow = actionDate ?? clock.GetCurrentInstant();
            // The provider throws on a null unit, so callers with no unit must pass
            // AuditActionUnit.None.
            var unitId = unitProvider.GetUnitIdForAction(actionUnit);

            var auditLogAction = auditRepository.Create(action, description, user, utcNow, objectId, unitId);
            return auditLogAction;
        }
    }
}
