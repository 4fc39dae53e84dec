using Dapper;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Interface for all data storage around ViewLog and related
    /// </summary>
    public interface IViewLogRepository
    {
        /// <summary>
        /// Paged by fetch and offset. activityType is nullable and has no default, so callers must
        /// pass it.
        /// </summary>
        List<ViewLog> Get(Guid patientId, int fetch, int offset, ViewLogActivityType? activityType);

        /// <summary>
        /// Gets the list of patient Ids that were updated when the given view log was recorded.
        /// </summary>
        List<Guid> GetPatientIds(Guid viewLogId);

        /// <summary>
        /// Create a new view log entry for a user and a patient
        /// </summary>
        void Create(Guid patientId, Guid staffUserId, DateTime? viewedDate = null, ViewLogActivityType activityType = ViewLogActivityType.ViewPatient, Guid? deviceId = null);
    }
}
