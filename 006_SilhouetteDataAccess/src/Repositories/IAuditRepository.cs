using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.Licensing.DataTypes;
using Silhouette.Shared.Security;
using System;
using NodaTime;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Provides an API for retrieving event logging data
    /// </summary>
    public interface IAuditRepository
    {
        /// <summary>
        /// Both objectId and unitId are optional because some actions have no target or no unit.
        /// </summary>
        AuditLogAction Create(
            AuditAction action,
            string description,
            AuditLogUser user,
            Instant actionDate,
            Guid? objectId,
            Guid? unitId);

        /// <summary>
        /// Records a sub-action under an existing audit entry, so one user action can cover many
        /// objects.
        /// </summary>
        void CreateChildAction(
            Guid auditLogActionId,
            AuditAction action,
            Guid objectId);

        /// <summary>
        /// Counts audit actions in the range, filtered by image type and metric kind.
        /// </summary>
        int CountActions(AuditAction action, Instant startDate, Instant endDate, MetricImageType imageType, MetricKind metricKind);

        /// <summary>
        /// Gets the total count of the AssessmentCreated actions which contained any kind of imaging during a given time range
        /// </summary>
        /// <param name="startDate">The inclusive lower bound of the subject time range</param>
        /// <param name="endDate">The exclusive upper bound of the subject time range</param>
        /// <returns>The count of assessments of any image type (2D, SFM, 3D) created in the given time period</returns>
        int CountAssessmentsCreatedWithImaging(Instant startDate, Instant endDate, UsageMetricType metricType);

        /// <summary>
        /// Gets the total count of the AssessmentCreated actions which contained files in any of the file attribute types during a given time range
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        int CountAssessmentsCreatedWithFiles(Instant startDate, Instant endDate);

        /// <summary>
        /// Returns the newest audit action of the given kind for this object.
        /// </summary>
        AuditLogAction GetLatestActionForEntity(Guid objectId, AuditAction action);
    }
}
