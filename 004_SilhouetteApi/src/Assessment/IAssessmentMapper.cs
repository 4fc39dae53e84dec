/*
 * Maps Series entities, which serve as assessments, and assessment signatures to their DTOs, one
 * at a time or as a list.
 */
using Silhouette.Api.Assessment.Dtos;
using Silhouette.DataAccess.Domain;
using System.Collections.Generic;

namespace Silhouette.Api.Assessment;

public interface IAssessmentMapper
{
    AssessmentDto ToDto(Series assessment);

    AssessmentSignatureDto ToDto(AssessmentSignature assessmentSignature);

    List<AssessmentDto> ToDtos(IReadOnlyList<Series> assessments);
}
