/*
 * Returns the errors found when a timeline summary DTO is validated.
 */
using Silhouette.Common.OperationHandling;
using System.Collections.Generic;

namespace Silhouette.Api.AssessmentType.TimelineSummary;
public interface ITimelineSummaryValidator
{
    IReadOnlyList<OperationError> TimelineSummaryValidation(TimelineSummaryDto timelineSummaryDto);
}
