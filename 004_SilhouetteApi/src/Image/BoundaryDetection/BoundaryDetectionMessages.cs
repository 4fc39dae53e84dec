/*
 * Fixed error texts for wound boundary detection. They cover a general failure, no boundary found,
 * and an invalid region of interest.
 */
namespace Silhouette.Api.Image.BoundaryDetection
{
    public static class BoundaryDetectionMessages
    {
        public const string DefaultErrorMessage = "Unable to automatically detect the wound boundary.";
        public const string BoundaryNotFoundErrorMessage = "A wound boundary was not found.";
        public const string InvalidRegionErrorMessage = "The region of interest is invalid.";
    }
}
