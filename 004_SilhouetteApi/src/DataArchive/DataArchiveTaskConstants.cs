/*
 * Timestamp format for assessment folder names; ExportAssessment strips its colons.
 */
namespace Silhouette.Api.DataArchive
{
    public class DataArchiveTaskConstants
    {
        public const string FileNameTimeStampFormat = "yyyy-MM-ddTHHmmsszzz";
    }
}
