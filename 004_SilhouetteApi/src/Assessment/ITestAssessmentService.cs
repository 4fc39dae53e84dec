/*
 * Validates an assessment DTO and returns only success or errors.
 */
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Assessment;

public interface ITestAssessmentService
{
    IOperationResult Validate(Dtos.AssessmentDto assessmentDto);
}
