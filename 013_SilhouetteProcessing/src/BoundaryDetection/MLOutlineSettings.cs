/*
 * Default parameters for the machine-learning outline run, used by MLOutline when no settings are
 * passed; every group is created here and can be replaced by the caller.
 */
namespace Silhouette.Processing.BoundaryDetection {
    public class MLOutlineSettings {
        public MLOutlineSettings() {
            
            // Model probabilities above 0.3 are set in the thresholded mask.
            PredictionThreshold = 0.3;
            IgnoreMarkerPixels = true;

            // SnapIterations and SnapDistance are not set here, so they keep whatever
            // CleaningSettings gives them; MLOutline also resamples the scaled outline at
            // EdgeSeedResampleDistance.
            EdgeCleaning = new Cleaning.CleaningSettings {
                EdgeSeedResampleDistance = 2.0,
                MajorityPercentage = 75,
                LargestEdgePercentage = 75,
                SmallEdgePercentage = 5,
                SmallEdgeCap = 50,
            };

            BoundaryRefining = new EdgeSnap.BoundaryRefiningSettings
            {
                ResampleDistance = 1.5,
                SnapDistance = 6,
                Iterations = 10,
            };

            // FilterLength and FilterOrder go to Filter2D.Smooth, and Tolerance goes to the RDP
            // point reduction.
            EdgeSimplification = new EdgeSimplifcationSettings {
                FilterLength = 31,
                FilterOrder = 3,
                Tolerance = 2.0,
            };

            OutlineConfidence = new OutlineConfidence.OutlineConfidenceSettings {
                SnapThresholdHighMedium = 1.0,
                SnapThresholdMediumLow = 3.5,
                DistanceThresholdHighMedium = 2.0,
                DistanceThresholdMediumLow = 4.0,
            };

        }

        public double PredictionThreshold { get; set; }

        public bool IgnoreMarkerPixels { get; set; }

        public EdgeSimplifcationSettings EdgeSimplification { get; set; }

        public Cleaning.CleaningSettings EdgeCleaning { get; set; }

        public EdgeSnap.BoundaryRefiningSettings BoundaryRefining { get; set; }

        public class EdgeSimplifcationSettings {
            public int FilterLength { get; set; }

            public int FilterOrder { get; set; }

            public double Tolerance { get; set; }
        }

        public OutlineConfidence.OutlineConfidenceSettings OutlineConfidence { get; set; }
    }
}
