/*
 * Checks the camera model's mapping between 3-D points and image locations. It covers a round trip
 * back to a unit direction, the mirrored image x axis, and how a half-turn rotation changes the
 * result.
 */
using Galtetec.Geometry;
using Silhouette.Processing.Camera;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class LensMappingTests
    {
        [Fact]
        public void Location_of_a_point_maps_back_to_its_direction()
        {
            var camera = new CameraParameters(640, 480, 500, 520, 320, 240);
            var xyz = new vector(0.1, -0.05, 1.0);

            // Mapping to a location and back must give the input's unit direction, compared to
            // nine decimal places for each component.
            vector loc = camera.XYZ2Loc(xyz);
            vector direction = camera.Loc2Direction(loc);

            vector expected = xyz.Normalize;
            Assert.Equal(expected.x, direction.x, 9);
            Assert.Equal(expected.y, direction.y, 9);
            Assert.Equal(expected.z, direction.z, 9);
        }

        [Fact]
        public void Image_x_is_mirrored_about_the_principal_point()
        {
            var camera = new CameraParameters(640, 480, 500, 500, 320, 240);

            vector loc = camera.XYZ2Loc(new vector(0.1, 0.0, 1.0));

            // 0.1 m to the right at depth 1 lands 50 pixels left of the principal point.
            Assert.Equal(640 - (320 + 50), loc.x, 9);
            // A point with zero y at depth 1 falls on the principal point's row, 240.
            Assert.Equal(240, loc.y, 9);
        }

        [Fact]
        public void Camera_turned_half_a_turn_sees_the_image_turned_half_a_turn()
        {
            var camera = new CameraParameters(640, 480, 500, 500, 300, 200);
            var turned = new CameraParameters(camera, CameraParameters.RotationDegrees.Degrees180);

            vector loc = camera.XYZ2Loc(new vector(0.1, 0.05, 1.0));
            // For the turned camera the point is negated in x and y. Because the principal point
            // is off-centre at (300, 200), the expected location is the original reflected through
            // the full 640 by 480 image, not through the principal point.
            vector turnedLoc = turned.XYZ2Loc(new vector(-0.1, -0.05, 1.0));

            Assert.Equal(640 - loc.x, turnedLoc.x, 9);
            Assert.Equal(480 - loc.y, turnedLoc.y, 9);
        }
    }
}
