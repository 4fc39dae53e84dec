/*
 * Returns the errors found in an assessment type DTO.
 */
using Silhouette.Common.OperationHandling;
using System.Collections.Generic;

namespace Silhouette.Api.AssessmentType;

public interface IAssessmentTypeValidator
{
    IReadOnlyList<OperationError> Validate(AssessmentTypeDto assessmentTypeDto);
}
