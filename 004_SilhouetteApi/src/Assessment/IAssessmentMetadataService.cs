/*
 * Fetches the metadata of one assessment by its id.
 */
using Silhouette.Common.OperationHandling;
using System;

namespace Silhouette.Api.Assessment;

public interface IAssessmentMetadataService
{
    IOperationResult<AssessmentMetadataDto> GetMetadata(Guid assessmentId);
}
