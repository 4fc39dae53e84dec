using System.Collections.Generic;
using Galtetec.Geometry;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class CalibrationLensTests
    {
        [Fact]
        public void Lens_inverse_of_a_lens_mapping_points_back_along_the_ray()
        {
            var calibration = CalibrationRecord_Star.GetDesignValues(CameraModel.SilhouetteStar3MP);
            // ModelNumber is set to the model that the design values were taken for.
            calibration.ModelNumber = (int)CameraModel.SilhouetteStar3MP;
            // This point is 280 in front of the camera along -z and close to the axis, so it falls
            // inside the image.
            var xyz = new vector(20.0, -15.0, -280.0);

            vector uv = calibration.LensMapping(xyz);
            vector ray = calibration.LensInverse(uv);

            // The ray is scaled to z = 1; scaled back to the point's depth it meets the point.
            vector back = (xyz.z / ray.z) * ray;
            Assert.Equal(xyz.x, back.x, 3);
            Assert.Equal(xyz.y, back.y, 3);
            Assert.InRange(uv.x, 0.0, 1.0);
            Assert.InRange(uv.y, 0.0, 1.0);
        }

        [Fact]
        public void Laser_mapping_puts_detections_on_the_laser_plane()
        {
            var calibration = CalibrationRecord_Star.GetDesignValues(CameraModel.SilhouetteStar3MP);
            calibration.ModelNumber = (int)CameraModel.SilhouetteStar3MP;

            vector p = calibration.Laser1Mapping(new vector(0.5, 0.4));

            // A point on the plane satisfies normal · p + offset = 0.
            Assert.Equal(0.0, vector.Dot(calibration.Laser1.normal, p) + calibration.Laser1.offset, 6);
        }

        [Fact]
        public void Camera_calibration_reports_the_largest_point_error_as_ErrMax()
        {
            var uv = new List<vector>();
            var xyz = new List<vector>();
            foreach (double z in new[] { 200.0, 260.0 })
                foreach (double y in new[] { -20.0, 20.0 })
                    foreach (double x in new[] { -20.0, 0.0, 20.0 })
                    {
                        xyz.Add(new vector(x, y, z));
                        // Ideal pinhole with unit focal length and centre 0.5: (20, -20, 200)
                        // gives (0.6, 0.4). That is twelve points over two depths.
                        uv.Add(new vector(x / z + 0.5, y / z + 0.5));
                    }
            // Only the first point is off.
            uv[0] = new vector(uv[0].x + 0.02, uv[0].y);

            var camera = CalibrationRecord_Star.CalibrateCameraLens(uv, xyz);

            // The fit takes up part of the 0.02 shift, so only a band around it is required, with
            // either sign.
            Assert.InRange(System.Math.Abs(camera.ErrMax), 0.01, 0.03);
        }
    }
}
