/*
 * Lists the outcomes of an ML outline run and gives display text for them.
 */
namespace Silhouette.Processing.BoundaryDetection {
    public static class MLOutlineStatus {
        /// <summary>
        /// Returns label then detail for known statuses; Unknown and any value without a case
        /// return the single string Unknown, so check the length before reading index 1.
        /// </summary>
        public static string[] ProcessingStatusString(ProcessingStatus status) {
            string[] statusDescriptions;
            switch (status) {
                case ProcessingStatus.Unprocessed: statusDescriptions = new[] { "Unprocessed", string.Empty }; break;
                case ProcessingStatus.Fail_ModelError: statusDescriptions = new[] { "FAIL", "Error with ML model" }; break;
                case ProcessingStatus.Fail_NoBoundaryDetected: statusDescriptions = new[] { "FAIL", "No wound boundary detected" }; break;
                case ProcessingStatus.OK: statusDescriptions = new[] { "OK", "Boundary detection successful" }; break;
                case ProcessingStatus.Unknown:
                default: statusDescriptions = new[] { "Unknown" }; break;
            }

            return statusDescriptions;
        }

        public enum ProcessingStatus {
            Unknown = 0,
            Unprocessed = 1,
            Fail_ModelError = 2,
            Fail_NoBoundaryDetected = 3,
            OK = 4,
            /// <summary>
            /// An alias with the same value as OK, so it maps to the same text.
            /// </summary>
            MLOutlineStatus_Ok = OK,
        }
    }
}
