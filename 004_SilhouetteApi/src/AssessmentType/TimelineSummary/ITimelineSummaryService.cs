/*
 * Gets and saves timeline summaries, looked up either by assessment type version or by attribute
 * type id.
 */
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.Api.AssessmentType.TimelineSummary;
public interface ITimelineSummaryService
{
    IOperationResult<TimelineSummaryDto> Get(AssessmentTypeVersionId assessmentTypeVersion);
    IOperationResult<TimelineSummaryDto> Save(TimelineSummaryDto timelineSummaryDto);

    IOperationResult<TimelineSummaryDto> GetTimelineSummaryByAttributeType(Guid attributeTypeId);
}
