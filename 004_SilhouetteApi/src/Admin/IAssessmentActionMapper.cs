using Silhouette.Api.Email;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Unit = Silhouette.DataAccess.Domain.MobileIntegration.Unit;

namespace Silhouette.Api.Admin;

public interface IAssessmentActionMapper
{
    AssessmentActionDto ToDto(AssessmentAction assessmentAction);
}
