using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Galtetec.Geometry;
using Silhouette.Processing.Camera;
using Silhouette.Processing.DepthProcessing;
using Silhouette.Processing.SurfaceModelling;
using Xunit;
using PartitionResult = Silhouette.Processing.DepthProcessing.DepthProcessing.PartitionResult;

namespace Silhouette.Processing.Tests
{
    public class PartitionTests
    {
        private static readonly CameraParameters Camera = new CameraParameters(100, 100, 100, 100, 50, 50);

        // Square outline in image locations; a point (x, y, 1) lands at (50 - 100x, 50 + 100y).
        private static readonly PointF[] Outline = { new PointF(30, 30), new PointF(70, 30), new PointF(70, 70), new PointF(30, 70) };

        private static Pointcloud Grid()
        {
            // The ±0.1 points land at 40 and 60, inside the 30 to 70 square. The ±0.3 points land
            // at 20 and 80, 10 pixels outside.
            var steps = new[] { -0.3, -0.1, 0.1, 0.3 };
            var points = new List<vector>();
            foreach (var y in steps)
                foreach (var x in steps)
                    points.Add(new vector(x, y, 1.0));
            return new Pointcloud(points);
        }

        [Fact]
        public void Partition_splits_a_point_cloud_by_the_outline()
        {
            var cloud = Grid();

            var result = cloud.Partition(Camera, Outline);

            Assert.Equal(4, result.Count(r => r == PartitionResult.inside));
            Assert.Equal(12, result.Count(r => r == PartitionResult.outside));
            var inside = cloud.ExtractPoints(result, PartitionResult.inside);
            Assert.Equal(4, inside.Count);
            // Only the four ±0.1 points are inside.
            Assert.All(inside.PointsWithError, p => Assert.Equal(0.1, System.Math.Abs(p.Item1.x), 9));
        }

        [Fact]
        public void Outside_points_beyond_the_keep_radius_or_the_cap_stay_unknown()
        {
            var cloud = Grid();

            // Edge neighbours are 10 pixels from the outline, corner points 14.1.
            var byRadius = cloud.Partition(Camera, Outline, outsideKeepRadius: 12);
            Assert.Equal(8, byRadius.Count(r => r == PartitionResult.outside));
            Assert.Equal(4, byRadius.Count(r => r == PartitionResult.unknown));

            // The cap limits outside points only; all four inside points are still marked.
            var byCap = cloud.Partition(Camera, Outline, maxOutsidePoints: 3);
            Assert.Equal(3, byCap.Count(r => r == PartitionResult.outside));
            Assert.Equal(4, byCap.Count(r => r == PartitionResult.inside));

            // A negative keep radius gives no result at all.
            Assert.Null(cloud.Partition(Camera, Outline, outsideKeepRadius: -1));
        }
    }
}
