/*
 * Null-safe state checks for an image DTO: each compares State with one AssessmentImageState
 * value, and a null DTO makes the lifted comparison false instead of throwing.
 */
namespace Silhouette.Api.Image.Dtos
{
    public static class ImageDtoExtensions
    {
        public static bool AssignedToAssessment(this ImageDto imageDto)
        {
            return imageDto?.State == AssessmentImageState.Assessment;
        }

        public static bool Deleted(this ImageDto imageDto)
        {
            return imageDto?.State == AssessmentImageState.Deleted;
        }

        public static bool ReturnedToPortfolio(this ImageDto imageDto)
        {
            return imageDto?.State == AssessmentImageState.Portfolio;
        }
    }
}
