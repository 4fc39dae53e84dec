/*
 * Gives each system event its own bit, so several events can be combined into one integer mask.
 */
namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// System events that can be raised by the application.
    /// </summary>
    public enum SilhouetteSystemEvent
    {
        /// <summary>
        /// Each value is 1 &lt;&lt; n, so AssessmentCreated is 1, OrderLinked is 32768 and
        /// MessageAcknowledged, the highest, is 524288.
        /// </summary>
        AssessmentCreated = 1 << 0,
        AssessmentUpdated = 1 << 1,
        AssessmentDeleted = 1 << 2,
        AssessmentSigned = 1 << 3,
        PatientCreated = 1 << 4,
        PatientUpdated = 1 << 5,
        PatientDeleted = 1 << 6,
        PatientMerged = 1 << 7,
        WoundCreated = 1 << 8,
        WoundUpdated = 1 << 9,
        WoundDeleted = 1 << 10,
        WoundStateCreated = 1 << 11,
        WoundStateUpdated = 1 << 12,
        WoundStateDeleted = 1 << 13,
        ProgressNoteSigned = 1 << 14,
        OrderLinked = 1 << 15,
        OrderUnlinked = 1 << 16,
        OrderStatusChanged = 1 << 17,
        MessageCreated = 1 << 18,
        MessageAcknowledged = 1 << 19,
        /// <summary>
        /// These aliases reuse existing bits: ProgressReportSigned is 16384 and MessageReceived is
        /// 262144, adding no new events.
        /// </summary>
        ProgressReportSigned = ProgressNoteSigned,
        MessageReceived = MessageCreated,
    }
}
