/*
 * Where an image sits: in an assessment, deleted, or in the portfolio.
 */
namespace Silhouette.Api.Image.Dtos
{
    public enum AssessmentImageState
    {
        Assessment,
        Deleted,
        Portfolio
    }
}
