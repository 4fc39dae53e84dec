/*
 * Thin wrapper over the static TimelineSummary domain methods: two lookups filter by assessment
 * type version or by attribute type, creation builds and persists a new summary, and deletion
 * loads by id before removing. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class TimelineSummaryRepository : ITimelineSummaryRepository
    {
        public IReadOnlyList<TimelineSummary> GetByAssessmentTypeVersion(Guid assessmentTypeVersionId)
        {
            return TimelineSummary.SelectByAssessmentTypeVersion(assessmentTypeVersionId);
        }

        public IReadOnlyList<TimelineSummary> GetByAttributeType(Guid attributeTypeId)
        {
            return TimelineSummary.SelectByAttributeType(attributeTypeId);
        }

        public TimelineSummary CreateTimelineSummary(Guid assessmentTypeVersionId, Guid attributeTypeId, string label, int orderIndex)
        {
            var timelineSummary = TimelineSummary.CreateNew(assessmentTypeVersionId, attributeTypeId, label, orderIndex);
            // Saving before returning hands the caller an already persisted summary.
            timelineSummary.Save();
            return timelineSummary;
        }

        public void Delete(Guid timelineSummaryId)
        {
            var timelineSummary = TimelineSummary.Load(timelineSummaryId);
            // An unknown id loads nothing, and the null-conditional call makes the delete a silent
            // no-op.
            timelineSummary?.Delete();
        }
    }
}
