using Dapper;
using System;
using System.Collections.Generic;
using Silhouette.Utilities;
using Silhouette.DataAccess.Domain;
#pragma warning disable 1591

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Summaries are looked up by assessment type version or by attribute type, and created from
    /// both.
    /// </summary>
    public interface ITimelineSummaryRepository
    {
       //Returns all the timeline summaries with the given assessmentTypeVersionId
        IReadOnlyList<TimelineSummary> GetByAssessmentTypeVersion(Guid assessmentTypeVersionId);

        //Returns all the timeline summaries with the given attributeTypeId
        IReadOnlyList<TimelineSummary> GetByAttributeType(Guid attributeTypeId);

        /// <summary>
        /// The parameter is spelled oderIndex, and callers using named arguments must use that
        /// spelling.
        /// </summary>
        TimelineSummary CreateTimelineSummary(
            Guid assessmentTypeVersionId, 
            Guid attributeTypeId, 
            string label, 
            int oderIndex);

        /// <summary>
        /// Removes one summary by its own id.
        /// </summary>
        void Delete(Guid timelineSummaryId);
    }

}
