/*
 * Holds the tunable parameters for one boundary-detection run, and the constructor fills every
 * group with defaults so a new instance works without further setup. Each group is a separate
 * settings object that a caller can edit or replace before the run. The colour-space,
 * simplification and confidence groups only hold values and make no checks.
 */
namespace Silhouette.Processing.BoundaryDetection {
    public class DFUSettings {
        public DFUSettings() {
            DebugOutput = false;
            IgnoreMarkerPixels = true;

            // No range check is made on these contrast values; they are stored exactly as given.
            ColourSpace = new ColourSpaceSettings {
                Contrast = 0.10,
                ContrastRange = 0.4,
                ContrastSD = 0.05,
            };

            EdgeCleaning = new Cleaning.CleaningSettings {
                SnapIterations = 3,
                SnapDistance = 100,
                EdgeSeedResampleDistance = 2.0,
                MajorityPercentage = 75,
                LargestEdgePercentage = 75,
                SmallEdgePercentage = 5,
                SmallEdgeCap = 50,
            };

            // These refining defaults are SnapDistance 100 with 3 iterations, where
            // MLOutlineSettings uses 6 with 10.
            BoundaryRefining = new EdgeSnap.BoundaryRefiningSettings {
                ResampleDistance = 1.5,
                SnapDistance = 100,
                Iterations = 3,
            };

            EdgeSimplification = new EdgeSimplifcationSettings {
                FilterLength = 31,
                FilterOrder = 3,
                Tolerance = 2.0,
            };

            // Each HighMedium threshold must stay below its MediumLow partner, because
            // CalculateConfidence tests them in that order and a reversed pair would leave Medium
            // unreachable.
            OutlineConfidence = new OutlineConfidence.OutlineConfidenceSettings {
                SnapThresholdHighMedium = 1.0,
                SnapThresholdMediumLow = 3.5,
                DistanceThresholdHighMedium = 2.0,
                DistanceThresholdMediumLow = 4.0,
            };

        }

        public bool DebugOutput { get; set; }

        public bool IgnoreMarkerPixels { get; set; }

        public ColourSpaceSettings ColourSpace { get; set; }

        public class ColourSpaceSettings {
            public double Contrast { get; set; }
            public double ContrastRange { get; set; }
            public double ContrastSD { get; set; }
        }

        public Cleaning.CleaningSettings EdgeCleaning { get; set; }

        public EdgeSnap.BoundaryRefiningSettings BoundaryRefining { get; set; }

        public EdgeSimplifcationSettings EdgeSimplification { get; set; }

        public class EdgeSimplifcationSettings {
            public int FilterLength { get; set; }

            public int FilterOrder { get; set; }

            public double Tolerance { get; set; }
        }

        public OutlineConfidence.OutlineConfidenceSettings OutlineConfidence { get; set; }
    }
}
