/*
 * Converts an AssessmentAction domain object into an AssessmentActionDto.
 */
using Silhouette.Api.Email;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

public interface IAssessmentActionMapper
{
    AssessmentActionDto ToDto(AssessmentAction assessmentAction);
}
