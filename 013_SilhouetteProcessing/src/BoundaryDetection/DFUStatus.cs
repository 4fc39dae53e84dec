/*
 * Turns processing outcomes into display text and maps an outline's confidence result onto a
 * status. ProcessingStatusString gives a short label and a detail line for each status it has a
 * case for. ConfidenceToStatus folds the combined confidence score into the good or poor OK
 * status. The enum carries a second set of names that alias the first by value.
 */
namespace Silhouette.Processing.BoundaryDetection {
    public static class DFUStatus {
        /// <summary>
        /// Returns label then detail, except for Unknown and any value without a case, such as OK
        /// and OK_NoUserEdits, which get a one-element array holding only Unknown, so callers must
        /// check the length before reading index 1. Aliased names share values, so NotFound gives
        /// No edges found.
        /// </summary>
        public static string[] ProcessingStatusString(ProcessingStatus status) {
            string[] statusDescriptions;
            switch (status) {
                case ProcessingStatus.Unprocessed: statusDescriptions = new[] { "Unprocessed", string.Empty }; break;
                case ProcessingStatus.OK_ConfidenceGood: statusDescriptions = new[] {"OK", "Confidence Good"}; break;
                case ProcessingStatus.OK_ConfidencePoor: statusDescriptions = new[] {"Caution", "Confidence Poor"}; break;
                case ProcessingStatus.Fail_InvalidClippingOutline: statusDescriptions = new[] {"FAIL", "Invalid clipping outline"}; break;
                case ProcessingStatus.Fail_ContrastLow: statusDescriptions = new[] {"FAIL", "Contrast Low"}; break;
                case ProcessingStatus.Fail_LowEdgeDensity: statusDescriptions = new[] {"FAIL", "Low edge density"}; break;
                case ProcessingStatus.Fail_NoEdgesFound: statusDescriptions = new[] {"FAIL", "No edges found"}; break;
                case ProcessingStatus.Fail_TooManyEdges: statusDescriptions = new[] {"FAIL", "Too many edges"}; break;
                case ProcessingStatus.Unknown:
                default: statusDescriptions = new[] {"Unknown"}; break;
            }

            return statusDescriptions;
        }

        internal static ProcessingStatus ConfidenceToStatus(OutlineConfidence.OutlineConfidenceResults confidence) {
            var status = ProcessingStatus.Unknown;

            // ScoreTotal is the lower of the snap and distance scores, so Medium still counts as
            // good, while a High snap score with a Low distance score yields OK_ConfidencePoor.
            switch (confidence.ScoreTotal) {
                case OutlineConfidence.OutlineConfidenceResults.ScoreConfidence.High: status = ProcessingStatus.OK_ConfidenceGood; break;
                case OutlineConfidence.OutlineConfidenceResults.ScoreConfidence.Medium: status = ProcessingStatus.OK_ConfidenceGood; break;
                case OutlineConfidence.OutlineConfidenceResults.ScoreConfidence.Low: status = ProcessingStatus.OK_ConfidencePoor; break;
                case OutlineConfidence.OutlineConfidenceResults.ScoreConfidence.Unknown:
                // An Unknown part score makes ScoreTotal Unknown too, since Unknown is zero and
                // the minimum is taken.
                default: status = ProcessingStatus.Unknown; break;
            }
            return status;
        }

        /// <summary>
        /// The values are explicit so the aliases below can reuse them; because an alias shares its
        /// value, a switch cannot have cases for both an original name and its alias.
        /// </summary>
        public enum ProcessingStatus {
            Unknown = 0,
            Unprocessed = 1,
            Fail_InvalidClippingOutline = 2,
            Fail_ContrastLow = 3,
            Fail_NoEdgesFound = 4,
            Fail_LowEdgeDensity = 5,
            Fail_TooManyEdges = 6,
            OK = 7,
            OK_NoUserEdits = 8,
            OK_ConfidenceGood = 9,
            OK_ConfidencePoor = 10,

            // The names the API's messages use, one for each value above. Only 7 to 9 give an
            // outline there, so a poor confidence counts among the boundaries not found.
            NotProcessed = Unprocessed,
            InvalidRegionOfInterest = Fail_InvalidClippingOutline,
            BoundaryNotUnique = Fail_ContrastLow,
            NotFound = Fail_NoEdgesFound,
            BoundaryNotSolid = Fail_LowEdgeDensity,
            BoundaryMultipleEdge = Fail_TooManyEdges,
            NotChecked = OK,
            NearBorder = OK_NoUserEdits,
            Found = OK_ConfidenceGood,
            BoundaryOnMultipleSurfaces = OK_ConfidencePoor,
        }
    }
}
