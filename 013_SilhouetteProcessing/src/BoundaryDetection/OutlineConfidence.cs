/*
 * Rates how trustworthy a detected outline is from two measurements. One is how far each resampled
 * point moves when EdgeSnap.AlignPt2Edge aligns it to the edge mask; the other is how evenly
 * spaced the snapped points are. Each measurement is reduced to an RMS value and graded High,
 * Medium or Low against a pair of thresholds. The results object combines the two grades by taking
 * the weaker one.
 */
using System;
using System.Collections.Generic;
using Galtetec.Geometry;
using DotNetMatrix;

namespace Silhouette.Processing.BoundaryDetection {
    public class OutlineConfidence {
        public static OutlineConfidenceResults CalculateConfidence(List<PointI> snappedLocs, List<PointI> resampledLocs, GeneralMatrix edgeMask,
            OutlineConfidenceSettings settings) {

            OutlineConfidenceResults result = new OutlineConfidenceResults();

            //
            // 1. Get a metric for how close each point moved during snap
            //

            double[] snapDistances = new double[resampledLocs.Count];

            for (int i = 0; i < resampledLocs.Count; i++) {
                var alignedPt = EdgeSnap.AlignPt2Edge(edgeMask, resampledLocs[i]);
                snapDistances[i] = resampledLocs[i].DistanceTo(alignedPt);
            }

            // RMS weights large moves more than a mean would: distances 0, 0 and 3 give about 1.73
            // rather than 1.
            result.ConfidenceSnap = DoubleUtility.RMS(snapDistances);

            //
            // 2. Get metric that decribes jurkiness of default edge from ML algo. Use vertex spacing from resampled snapped locs
            //

            double[] pointDistances = new double[snappedLocs.Count];

            // The modulo closes the loop, so the gap from the last point back to the first is
            // included.
            for (int i = 0; i < snappedLocs.Count; i++) {
                var lastPoint = snappedLocs[i];
                var point = snappedLocs[(i + 1) % snappedLocs.Count];
                pointDistances[i] = PointI.DistanceBetween(lastPoint, point);
            }

            result.ConfidenceDistance = DoubleUtility.RMS(pointDistances);

            //
            // 3. Assign confidence score for snap, point spacing
            //

            if (result.ConfidenceSnap <= settings.SnapThresholdHighMedium) {
                // Tests are inclusive and run in order, so with the defaults 1.0 and 3.5 a snap
                // RMS of 1.0 is High, 2.0 is Medium and 3.6 is Low.
                result.ScoreSnap = OutlineConfidenceResults.ScoreConfidence.High;
            }
            else if (result.ConfidenceSnap <= settings.SnapThresholdMediumLow) {
                result.ScoreSnap = OutlineConfidenceResults.ScoreConfidence.Medium;
            }
            else {
                result.ScoreSnap = OutlineConfidenceResults.ScoreConfidence.Low;
            }

            if (result.ConfidenceDistance <= settings.DistanceThresholdHighMedium) {
                result.ScoreDistance = OutlineConfidenceResults.ScoreConfidence.High;
            }
            else if (result.ConfidenceDistance <= settings.DistanceThresholdMediumLow) {
                result.ScoreDistance = OutlineConfidenceResults.ScoreConfidence.Medium;
            }
            else {
                result.ScoreDistance = OutlineConfidenceResults.ScoreConfidence.Low;
            }

            // Valid is set only once both grades are assigned; a new results object reports false.
            result.Valid = true;

            return result;
        }

        public class OutlineConfidenceSettings {
            public double SnapThresholdHighMedium { get; set; }
            public double SnapThresholdMediumLow { get; set; }
            public double DistanceThresholdHighMedium { get; set; }
            public double DistanceThresholdMediumLow { get; set; }
        }

        public class OutlineConfidenceResults {

            public OutlineConfidenceResults() {
                Valid = false;
                ScoreSnap = ScoreConfidence.Unknown;
                ScoreDistance = ScoreConfidence.Unknown;
            }

            public bool Valid { get; set; }
            public double ConfidenceSnap { get; set; }
            public double ConfidenceDistance { get; set; }
            /// <summary>
            /// Plain sum of the two raw RMS values; the grades do not use it.
            /// </summary>
            public double ConfidenceTotal => ConfidenceSnap + ConfidenceDistance;
            public ScoreConfidence ScoreSnap { get; set; }
            public ScoreConfidence ScoreDistance { get; set; }

            /// <summary>
            /// The enum values order the grades from Unknown at 0 to High at 3, so the minimum is
            /// the weaker grade: High with Medium gives Medium, and any Unknown gives Unknown.
            /// </summary>
            public ScoreConfidence ScoreTotal =>
                (ScoreConfidence)Math.Min((int)ScoreSnap, (int)ScoreDistance);

            public static string ScoreToString(ScoreConfidence score) {
                switch (score) {
                    case ScoreConfidence.Low: return "Low";
                    case ScoreConfidence.Medium: return "Medium";
                    case ScoreConfidence.High: return "High";
                    case ScoreConfidence.Unknown: 
                    default: return "Unknown";
                }
            }

            /// <summary>
            /// These explicit values set the order ScoreTotal relies on, so reordering them changes
            /// which grade wins.
            /// </summary>
            public enum ScoreConfidence {
                Unknown = 0,
                Low = 1,
                Medium = 2,
                High = 3
            }
        }
    }
}
