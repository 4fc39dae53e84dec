using System.Collections.Generic;
using Galtetec.Geometry;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void Rotate_about_a_line_turns_points_about_that_line()
        {
            // A quarter turn about the X axis takes Y to Z.
            var turned = vector.Rotate(90, new vector(1.0, 0.0, 0.0)) * new vector(0.0, 1.0, 0.0);
            Assert.True(VectorUtility.AreVectorsNearlyEqual(new vector(0.0, 0.0, 1.0), turned), turned.ToString());

            // A point on a tilted line stays where it is.
            var onAxis = vector.Rotate(90, new vector(1.0, 2.0, 2.0)) * new vector(2.0, 4.0, 4.0);
            Assert.True(VectorUtility.AreVectorsNearlyEqual(new vector(2.0, 4.0, 4.0), onAxis), onAxis.ToString());
        }

        [Fact]
        public void Closest_point_on_a_plane_from_three_vertices_lies_on_the_plane()
        {
            // The plane z = 1 through three corners; its normal has length 4.
            var p = new plane(new vector(0.0, 0.0, 1.0), new vector(2.0, 0.0, 1.0), new vector(0.0, 2.0, 1.0));

            vector closest = p & new vector(3.0, 4.0, 5.0);

            Assert.Equal(3.0, closest.x, 6);
            Assert.Equal(4.0, closest.y, 6);
            Assert.Equal(1.0, closest.z, 6);
        }

        [Fact]
        public void Best_line_of_points_spread_along_x_runs_along_x()
        {
            var points = new List<vector>();
            for (int i = 0; i < 6; i++)
                points.Add(new vector(10.0 * i, i % 2, 0.0));

            var fit = new bestfit(points);

            Assert.InRange(fit.LineError, 0.0, 0.6);
        }
    }
}
