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
    }
}
