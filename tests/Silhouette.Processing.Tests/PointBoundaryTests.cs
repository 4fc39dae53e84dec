using System.Drawing;
using System.Linq;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class PointBoundaryTests
    {
        private static float[] Xs(PointBoundary boundary)
        {
            return boundary.Points.Select(p => p.Point.X).ToArray();
        }

        [Fact]
        public void InsertPointAfter_in_a_backward_segment_puts_the_point_next_in_order()
        {
            var boundary = new PointBoundary();
            boundary.AddNewSegmentPoint(new PointF(1, 0), true);
            boundary.AddPoint(new PointF(2, 0));
            boundary.AddPoint(new PointF(3, 0));
            var after = boundary.Points.Single(p => p.Point.X == 2);

            boundary.InsertPointAfter(new EditPointF(new PointF(9, 0)), after);

            Assert.Equal(new float[] { 3, 2, 9, 1 }, Xs(boundary));
        }

        [Fact]
        public void RemovePointAfter_across_backward_segments_removes_the_inserted_point()
        {
            var boundary = new PointBoundary();
            boundary.AddNewSegmentPoint(new PointF(1, 0), true);
            boundary.AddPoint(new PointF(2, 0));
            boundary.AddNewSegmentPoint(new PointF(3, 0), true);
            boundary.AddPoint(new PointF(4, 0));
            var after = boundary.Points.Single(p => p.Point.X == 3);
            var inserted = new EditPointF(new PointF(9, 0));

            boundary.InsertPointAfter(inserted, after);
            Assert.Equal(new float[] { 4, 3, 9, 2, 1 }, Xs(boundary));

            boundary.RemovePointAfter(inserted, after);
            Assert.Equal(new float[] { 4, 3, 2, 1 }, Xs(boundary));
        }

        [Fact]
        public void RemoveLastSegment_after_ClearAllPoints_removes_the_new_segment()
        {
            var boundary = new PointBoundary();
            boundary.AddNewSegmentPoint(new PointF(1, 0), false);
            boundary.AddNewSegmentPoint(new PointF(2, 0), false);
            boundary.ClearAllPoints();
            boundary.AddNewSegmentPoint(new PointF(3, 0), false);

            boundary.RemoveLastSegment(Color.Blue);

            Assert.Equal(0, boundary.PointCount);
        }
    }
}
