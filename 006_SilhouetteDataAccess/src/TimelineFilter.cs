/*
 * Holds an optional start date, an optional end date and a list of assessment type ids used to
 * filter a timeline.
 */
using System;
using System.Collections.Generic;
namespace Silhouette.DataAccess
{
    public class TimelineFilter
    {
        public DateTimeOffset? StartDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
        public List<Guid> AssessmentTypeIds { get; set; }

        public TimelineFilter(
            DateTimeOffset? startDate = null,
            DateTimeOffset? endDate = null,
            List<Guid> assessmentTypeIds = null
        )
        {
            StartDate = startDate;
            EndDate = endDate;
            // A null list becomes an empty one, so the property is never null right after
            // construction.
            AssessmentTypeIds = assessmentTypeIds ?? new List<Guid>();
        }
    }
}
