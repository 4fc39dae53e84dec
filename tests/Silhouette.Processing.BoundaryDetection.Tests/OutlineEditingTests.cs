using System.Collections.Generic;
using System.Linq;
using Galtetec.Geometry;
using Xunit;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    public class OutlineEditingTests
    {
        /// <summary>
        /// The arguments are read as x, y pairs.
        /// </summary>
        private static List<PointI> Points(params int[] xy)
        {
            var points = new List<PointI>();
            for (int i = 0; i < xy.Length; i += 2)
                points.Add(new PointI(xy[i], xy[i + 1]));
            return points;
        }

        // a 10 x 10 square, corners and side midpoints, clockwise on screen from (0,0)
        private static List<PointI> Square() => Points(0, 0, 5, 0, 10, 0, 10, 5, 10, 10, 5, 10, 0, 10, 0, 5);

        [Fact]
        public void MergeSegment_replaces_the_shorter_stretch_between_the_segments_ends()
        {
            // (1,-1) is nearest index 0 and (9,-1) is nearest index 2. Points 0 to 2 are replaced,
            // and the result starts with the segment.
            var merged = OutlineEditing.MergeSegment(Square(), Points(1, -1, 5, -4, 9, -1));

            Assert.Equal(Points(1, -1, 5, -4, 9, -1, 10, 5, 10, 10, 5, 10, 0, 10, 0, 5), merged);
        }

        [Fact]
        public void MergeSegment_turns_a_segment_drawn_the_other_way_round()
        {
            var segment = Points(9, -1, 5, -4, 1, -1);

            var merged = OutlineEditing.MergeSegment(Square(), segment);

            Assert.Equal(Points(1, -1, 5, -4, 9, -1, 10, 5, 10, 10, 5, 10, 0, 10, 0, 5), merged);
            // The caller's list itself is reversed.
            Assert.Equal(Points(1, -1, 5, -4, 9, -1), segment);
        }

        [Fact]
        public void MergeSegment_across_the_start_of_the_outline_keeps_the_points_between_end_and_start()
        {
            // from near (0,5), index 7, round the corner at index 0 to near (5,0), index 1
            var merged = OutlineEditing.MergeSegment(Square(), Points(-1, 5, -3, -3, 5, -1));

            // (0,5) and (0,0) are dropped, (5,0) is kept, and the result ends with the segment.
            Assert.Equal(Points(5, 0, 10, 0, 10, 5, 10, 10, 5, 10, 0, 10, -1, 5, -3, -3, 5, -1), merged);
        }

        [Fact]
        public void MergeSegment_with_both_ends_nearest_one_point_keeps_the_rest_of_the_outline()
        {
            // both ends lie nearest (5,0)
            var merged = OutlineEditing.MergeSegment(Square(), Points(4, -1, 6, -1));

            // This is the seven square points other than (5,0), plus the two segment points.
            Assert.Equal(9, merged.Count);
            Assert.Equal(Points(0, 0, 10, 0, 10, 5, 10, 10, 5, 10, 0, 10, 0, 5), merged.Where(p => p.Y >= 0));
        }

        [Fact]
        public void MergeSegment_drops_repeated_points()
        {
            // The segment starts on (0,0) and repeats (10,0). Each point appears once in the
            // result.
            var merged = OutlineEditing.MergeSegment(Square(), Points(0, 0, 5, -3, 10, 0, 10, 0));

            Assert.Equal(Points(0, 0, 5, -3, 10, 0, 10, 5, 10, 10, 5, 10, 0, 10, 0, 5), merged);
        }

        [Fact]
        public void RemoveSelfIntersections_cuts_off_a_twisted_loop_and_keeps_the_larger_part()
        {
            // square with a small loop at (14..18, 10..14) tied on where two edges cross near (11.8, 11.8)
            var outline = Points(0, 0, 10, 0, 10, 10, 14, 14, 18, 14, 18, 10, 14, 10, 9, 14, 0, 10);
            Assert.Equal(Points(0, 0, 10, 0, 10, 10, 14, 10, 9, 14, 0, 10), OutlineEditing.RemoveSelfIntersections(outline));

            // the same outline started inside the loop: now the part between the crossing
            // edges is the larger one
            var rotated = Points(14, 14, 18, 14, 18, 10, 14, 10, 9, 14, 0, 10, 0, 0, 10, 0, 10, 10);
            Assert.Equal(Points(9, 14, 0, 10, 0, 0, 10, 0), OutlineEditing.RemoveSelfIntersections(rotated));

            // The vector overload must give the same points as the PointI one.
            var vectors = rotated.Select(p => new vector(p.X, p.Y)).ToList();
            Assert.Equal(new[] { 9.0, 14, 0, 10, 0, 0, 10, 0 },
                OutlineEditing.RemoveSelfIntersections(vectors).SelectMany(v => new[] { v.x, v.y }));
        }

        [Fact]
        public void RemoveSelfIntersections_leaves_a_simple_outline_alone()
        {
            // Nothing crosses, so the outline comes back unchanged, with the same start point.
            Assert.Equal(Square(), OutlineEditing.RemoveSelfIntersections(Square()));
        }
    }
}
