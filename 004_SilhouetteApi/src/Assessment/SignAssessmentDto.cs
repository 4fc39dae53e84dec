/*
 * Request body carrying the password supplied when signing an assessment.
 */
namespace Silhouette.Api.Assessment
{
    public sealed class SignAssessmentDto
    {
        public string Password { get; set; }
    }
}
