using System.Collections.Generic;
using DotNetMatrix;
using Xunit;
using static Silhouette.Processing.BoundaryDetection.OutlineConfidence.OutlineConfidenceResults;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    public class OutlineConfidenceTests
    {
        /// <summary>
        /// The score thresholds come from the default settings, so the expected High, Medium and
        /// Low levels depend on them.
        /// </summary>
        private static readonly OutlineConfidence.OutlineConfidenceSettings Settings = new DFUSettings().OutlineConfidence;

        // 20 x 20 mask whose only edge is column 5
        private static GeneralMatrix EdgeAtColumn5()
        {
            var mask = new GeneralMatrix(20, 20);
            for (int row = 0; row < 20; row++)
                mask.SetElement(row, 5, 1);
            return mask;
        }

        /// <summary>
        /// Point order matters, because spacing is measured between consecutive points and from the
        /// last point back to the first.
        /// </summary>
        private static List<PointI> Column(int x, params int[] ys)
        {
            var points = new List<PointI>();
            foreach (int y in ys)
                points.Add(new PointI(x, y));
            return points;
        }

        [Fact]
        public void CalculateConfidence_of_an_outline_on_the_edge_with_close_points_is_high()
        {
            // The spacing is 1 between each pair, including 5 back to 4, so the distance RMS is 1.
            // Every point in the second list lies on column 5, so snap is 0.
            var result = OutlineConfidence.CalculateConfidence(Column(5, 4, 5, 6, 5), Column(5, 4, 5, 6), EdgeAtColumn5(), Settings);

            Assert.True(result.Valid);
            Assert.Equal(0.0, result.ConfidenceSnap);
            Assert.Equal(1.0, result.ConfidenceDistance);
            Assert.Equal(ScoreConfidence.High, result.ScoreTotal);
        }

        [Fact]
        public void CalculateConfidence_scores_snap_distance_and_spacing_separately_and_takes_the_worse()
        {
            // each resampled point lies 3 pixels from the edge: RMS 3, medium
            // spacing 4, 4, 4 and 12 back to the start: RMS sqrt(48), low
            var result = OutlineConfidence.CalculateConfidence(Column(5, 2, 6, 10, 14), Column(8, 2, 6, 10, 14), EdgeAtColumn5(), Settings);

            Assert.Equal(3.0, result.ConfidenceSnap, 6);
            Assert.Equal(ScoreConfidence.Medium, result.ScoreSnap);
            Assert.Equal(System.Math.Sqrt(48), result.ConfidenceDistance, 6);
            Assert.Equal(ScoreConfidence.Low, result.ScoreDistance);
            Assert.Equal(ScoreConfidence.Low, result.ScoreTotal);
        }

        [Fact]
        public void A_point_far_from_the_edge_is_measured_to_the_edge_across_the_image()
        {
            // Column 19 is 14 pixels from column 5, near the far side of the 20-wide mask.
            var result = OutlineConfidence.CalculateConfidence(Column(5, 4, 5), Column(19, 4), EdgeAtColumn5(), Settings);

            Assert.Equal(14.0, result.ConfidenceSnap, 6);
            Assert.Equal(ScoreConfidence.Low, result.ScoreSnap);
        }
    }
}
