
/*
 * Extension methods on the SilhouetteSystemEvent enum sort an event value into a category: order,
 * assessment, patient, progress note, wound or message. Each category is checked by comparing the
 * value against a fixed list of members. The checks keep no state, so they can be called in any
 * order. Only the combined assessment-or-patient check reuses two of the others. A value missing
 * from a category's list, including an undefined integer cast to the enum, makes that check return
 * false.
 */
namespace Silhouette.DataAccess.Domain
{
    public static class SilhouetteSystemEventExtensions
    {
        /// <summary>
        /// True only for linking, unlinking and status changes. Any other value, including a newly
        /// added order member, falls through to false until it is listed here.
        /// </summary>
        public static bool IsOrderSystemEventType(this SilhouetteSystemEvent eventType)
        {
            switch (eventType)
            {
                case SilhouetteSystemEvent.OrderLinked:
                case SilhouetteSystemEvent.OrderUnlinked:
                case SilhouetteSystemEvent.OrderStatusChanged:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsAssessmentSystemEventType(this SilhouetteSystemEvent eventType)
        {
            return eventType == SilhouetteSystemEvent.AssessmentCreated ||
                   eventType == SilhouetteSystemEvent.AssessmentUpdated ||
                   eventType == SilhouetteSystemEvent.AssessmentDeleted ||
                   eventType == SilhouetteSystemEvent.AssessmentSigned;
        }

        /// <summary>
        /// Delegates to the two single-category checks, so adding a member to either list widens
        /// this check too. For example, PatientMerged yields true through the patient branch.
        /// </summary>
        public static bool IsAssessmentOrPatientSystemEventType(this SilhouetteSystemEvent eventType)
        {
            return eventType.IsAssessmentSystemEventType() || eventType.IsPatientSystemEventType();
        }

        public static bool IsPatientSystemEventType(this SilhouetteSystemEvent eventType)
        {
            switch (eventType)
            {
                case SilhouetteSystemEvent.PatientCreated:
                case SilhouetteSystemEvent.PatientUpdated:
                case SilhouetteSystemEvent.PatientDeleted:
                case SilhouetteSystemEvent.PatientMerged:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsProgressNoteSystemEventType(this SilhouetteSystemEvent eventType)
        {
            // Only the signed note counts as a progress note event.
            return eventType == SilhouetteSystemEvent.ProgressNoteSigned;
        }

        /// <summary>
        /// Covers wound records and their wound states, six members in all.
        /// </summary>
        public static bool IsWoundSystemEventType(this SilhouetteSystemEvent eventType)
        {
            switch (eventType)
            {
                case SilhouetteSystemEvent.WoundCreated:
                case SilhouetteSystemEvent.WoundUpdated:
                case SilhouetteSystemEvent.WoundDeleted:
                case SilhouetteSystemEvent.WoundStateCreated:
                case SilhouetteSystemEvent.WoundStateUpdated:
                case SilhouetteSystemEvent.WoundStateDeleted:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsMessageSystemEventType(this SilhouetteSystemEvent eventType)
        {
            return eventType == SilhouetteSystemEvent.MessageCreated ||
                   eventType == SilhouetteSystemEvent.MessageAcknowledged;
        }
    }
}
