/*
 * Numbers the central processing applications; the values are explicit and skip 4 to 6 and 8.
 */
namespace Silhouette.Common
{
    /// <summary> Available central applications</summary>
    public enum ProcessingApplications
    {
        None = 0,
        ServerProcessor = 1,
        DicomClientTask = 2,
        HL7DispatcherTask = 3,
        AssessmentEmailAndReportGeneratorTask = 7,
        ImageReportGeneratorTask = 9
    }
}
