using System;
using System.Collections.Generic;
using System.Linq;
using DotNetMatrix;
using Galtetec.Geometry;
using Silhouette.Processing.Filter;
using Xunit;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    public class FilterTests
    {
        [Fact]
        public void Filter1D_Smooth_wraps_round_when_circular_and_repeats_the_end_values_when_not()
        {
            var input = new double[] { 3, 0, 0, 0, 0 };

            // Window 3, order 1, on {3, 0, 0, 0, 0}. Circular: index 0 is (0 + 3 + 0) / 3 = 1, and
            // index 4 takes the 3 from the wrapped-round start. Not circular: index 0 repeats its
            // 3, giving (3 + 3 + 0) / 3 = 2. Rounding to 9 places absorbs floating error.
            Assert.Equal(new[] { 1.0, 1, 0, 0, 1 }, Filter1D.Smooth(input, 3, 1, true).Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { 2.0, 1, 0, 0, 0 }, Filter1D.Smooth(input, 3, 1, false).Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void Filter1D_Smooth_keeps_constants_and_cubics_and_refuses_other_filters()
        {
            var constant = Enumerable.Repeat(7.0, 40).ToArray();
            Assert.All(Filter1D.Smooth(constant, 31, 3, true), v => Assert.Equal(7.0, v, 9));

            // the order-3 filters pass a cubic unchanged away from the ends
            var cubic = Enumerable.Range(0, 40).Select(i => 0.001 * i * i * i - 0.05 * i * i + i).ToArray();
            // Window 21 reaches 10 either side, so only indices 10 to 29 of 40 have a full window
            // and are checked.
            var smoothed = Filter1D.Smooth(cubic, 21, 3, false);
            for (int i = 10; i < 30; i++)
                Assert.Equal(cubic[i], smoothed[i], 6);

            // Both window 4 and window 5 with order 1 throw, while 3/1, 21/3 and 31/3 are
            // accepted.
            Assert.Throws<ArgumentException>(() => Filter1D.Smooth(constant, 4, 1, true));
            Assert.Throws<ArgumentException>(() => Filter1D.Smooth(constant, 5, 1, true));
        }

        [Fact]
        public void Filter1D_Median_and_Sigmoid()
        {
            Assert.Equal(3.0, Filter1D.Median(new double[] { 9, 1, 3 }));
            // With an even count, the median averages the middle two: sorted 1, 2, 3, 10 gives (2
            // + 3) / 2 = 2.5.
            Assert.Equal(2.5, Filter1D.Median(new double[] { 10, 1, 3, 2 }));
            // 1 / (1 + e^−x): x = 0 gives 0.5.
            Assert.Equal(new[] { 0.5, 1 / (1 + Math.Exp(-2)) }, Filter1D.Sigmoid(new[] { 0f, 2f }));
        }

        [Fact]
        public void Filter2D_PointReduction_keeps_the_corners_of_a_path()
        {
            var path = new List<PointI> { new PointI(0, 0), new PointI(1, 0), new PointI(2, 0), new PointI(3, 0), new PointI(4, 0),
                new PointI(4, 1), new PointI(4, 2), new PointI(4, 3), new PointI(4, 4) };
            // The straight runs collapse to their ends within tolerance 0.5; only the corner (4,
            // 0) survives between them.
            Assert.Equal(new[] { new PointI(0, 0), new PointI(4, 0), new PointI(4, 4) }, Filter2D.PointReduction(path, 0.5));

            // (2, 0.4) is 0.4 off the line, under the 0.5 tolerance, so it is dropped too.
            var vectors = path.Select(p => new vector(p.X, p.Y + (p.X == 2 ? 0.4 : 0))).ToList();
            Assert.Equal(new[] { 0.0, 0, 4, 0, 4, 4 }, Filter2D.PointReduction(vectors, 0.5).SelectMany(v => new[] { v.x, v.y }));
        }

        [Fact]
        public void Filter2D_PointReduction_of_points_that_all_equal_the_first_keeps_the_ends()
        {
            // A path that never leaves its first point keeps just its first and last points.
            var same = Enumerable.Repeat(new PointI(3, 4), 4).ToList();
            Assert.Equal(new[] { new PointI(3, 4), new PointI(3, 4) }, Filter2D.PointReduction(same, 0.5));

            var vectors = Enumerable.Repeat(new vector(3, 4), 4).ToList();
            Assert.Equal(new[] { 3.0, 4, 3, 4 }, Filter2D.PointReduction(vectors, 0.5).SelectMany(v => new[] { v.x, v.y }));
        }

        [Fact]
        public void Filter2D_Median_with_an_even_size_takes_the_5x5_window()
        {
            var image = new GeneralMatrix(7, 7);
            image.SetElement(3, 3, 9);

            // Size 4 acts as a 5 × 5 window. One 9 among 24 zeros gives a median of 0.
            Assert.Equal(0.0, Filter2D.Median(image, null, 4).GetElement(3, 3));
        }

        [Fact]
        public void Filter2D_Smooth_of_a_closed_outline_keeps_its_points_and_centre()
        {
            // A 20 × 20 square of 80 points, one per unit step. Index 20 is the corner (20, 0).
            var outline = new List<PointI>();
            for (int i = 0; i < 40; i++)
                outline.Add(new PointI(i < 20 ? i : 20, i < 20 ? 0 : i - 20));
            for (int i = 0; i < 40; i++)
                outline.Add(new PointI(i < 20 ? 20 - i : 0, i < 20 ? 20 : 20 - (i - 20)));

            // The outline is closed, so smoothing wraps round and no end is pinned.
            List<vector> smoothed = Filter2D.Smooth(outline, 11, 3);

            Assert.Equal(outline.Count, smoothed.Count);
            Assert.Equal(outline.Average(p => p.X), smoothed.Average(v => v.x), 6);
            Assert.Equal(outline.Average(p => p.Y), smoothed.Average(v => v.y), 6);
            // the corners are rounded off
            Assert.True(smoothed[20].x < 20 && smoothed[20].y > 0);
        }

        [Fact]
        public void Filter2D_masks_thresholds_and_locates_pixels()
        {
            // Row-major 2 × 3 matrix. The threshold is 0.7 × 8 = 5.6, keeping 6 and 8; 10 is
            // masked out. The value 4 sits at row 0, column 2.
            var image = new GeneralMatrix(new[] { new double[] { 0, 2, 4 }, new double[] { 6, 8, 10 } });
            var mask = new GeneralMatrix(new[] { new double[] { 1, 1, 0 }, new double[] { 1, 1, 0 } });

            Assert.Equal(new[] { 0.0, 2, -1, 6, 8, -1 }, Filter2D.ApplyMask(image, mask, -1).RowPackedCopy);
            // Keeps only the mask's columns 0 and 1, giving a 2 × 2 result.
            Assert.Equal(new[] { 0.0, 2, 6, 8 }, Filter2D.ApplyMaskAndExtract(image, mask).RowPackedCopy);
            // relative to the largest masked value, 8
            Assert.Equal(new[] { 0.0, 0, 0, 1, 1, 0 }, Filter2D.GlobalNormalisedThreshold(image, 0.7, mask).RowPackedCopy);
            // [column, row]
            Assert.Equal(new[] { 2.0, 0 }, Filter2D.ExtractLocations(image, 4).Single());
        }

        [Fact]
        public void Filter2D_Sobel_and_EdgeOfEdge_find_the_edge_of_a_region()
        {
            var image = new GeneralMatrix(7, 7);
            for (int row = 2; row <= 4; row++)
                for (int col = 2; col <= 4; col++)
                    image.SetElement(row, col, 1);

            // At (3, 1), the block's column 2 weighs in with 1 + 2 + 1 = 4. Inside the block, and
            // far from it, the gradient is 0.
            var edges = Filter2D.Sobel(image);
            Assert.Equal(0.0, edges.GetElement(3, 3));
            Assert.Equal(4.0, edges.GetElement(3, 1));
            Assert.Equal(0.0, edges.GetElement(0, 0));

            // The centre of a filled block is not part of the rim.
            var rim = Filter2D.EdgeOfEdge(image);
            Assert.Equal(8.0, rim.Sum());
            Assert.Equal(0.0, rim.GetElement(3, 3));
        }
    }
}
