/*
 * Compile-time constants shared across the API for paging and assessment limits, patient access
 * attempts, a UTC date format and an install path.
 */
namespace Silhouette.Api
{
    public class Constants
    {
        public const string SilhouetteConnectInstallUrl = "/install";
        public const int DefaultPageSize = 50;
        public const int AssessmentDefaultLimit = 20;
        public const int MaximumPageSize = 1000;
        public const int MaximumPageNumber = 10000;
        public const string UtcDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        public const int MaximumPatientAccessAttempts = 5;
    }
}
