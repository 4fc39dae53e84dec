/*
 * Maps an assessment type version to its DTO, with extra data chosen by the option flags.
 */
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType;

public interface IAssessmentTypeMapper
{
    AssessmentTypeDto Map(AssessmentTypeVersion assessmentTypeVersion, AssessmentTypeMapperOptions options = AssessmentTypeMapperOptions.None);
}
