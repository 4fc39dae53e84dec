using System;
using System.Collections.Generic;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Processing.SurfaceModelling;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class SplineMeasurementTests
    {
        private const int Width = 400;
        private const int Height = 300;
        private const double Distance = 280;

        private static CalibrationRecord_Star Calibration()
        {
            var calibration = CalibrationRecord_Star.GetDesignValues(CameraModel.SilhouetteStar3MP);
            calibration.ModelNumber = (int)CameraModel.SilhouetteStar3MP;
            return calibration;
        }

        // The image a laser makes on a target 280 mm in front of the camera, flat but for a hollow
        // in the middle: flat-bottomed to radius 12 mm, its wall rising to the surface at 20 mm.
        // Each pixel's ray meets the target, and pixels whose point lies on the laser plane light
        // up red.
        private static Frame LaserFrame(CalibrationRecord_Star calibration, plane laser, double bowlDepth)
        {
            var image = new PixelArray(Width, Height);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    vector ray = calibration.LensInverse(new vector((x + 0.5) / Width, (y + 0.5) / Height));
                    vector p = (-Distance / ray.z) * ray;
                    for (int k = 0; k < 10; k++)
                    {
                        double r = Math.Sqrt(p.x * p.x + p.y * p.y);
                        double z = -Distance - bowlDepth * Math.Max(0, Math.Min(1, (20 - r) / 8));
                        p = (z / ray.z) * ray;
                    }
                    double d = vector.Dot(laser.normal, p) + laser.offset;
                    double i = 255 * Math.Exp(-d * d / 0.5);
                    image[y, x] = new pixel((int)i, 0, 0);
                }
            }
            return new Frame(image);
        }

        private static SDR_Star Record(CalibrationRecord_Star calibration, double bowlDepth = 0)
        {
            var texture = new PixelArray(Width, Height);
            return new SDR_Star(calibration, new ScannerInfo((int)CameraModel.SilhouetteStar3MP, 1, "SN-1"), new Frame(texture),
                LaserFrame(calibration, calibration.Laser1, bowlDepth), LaserFrame(calibration, calibration.Laser2, bowlDepth),
                LaserFrame(calibration, calibration.Laser3, bowlDepth));
        }

        private static vector UV(CalibrationRecord_Star calibration, double x, double y)
        {
            return calibration.LensMapping(new vector(x, y, -Distance));
        }

        private static List<vector> Circle(CalibrationRecord_Star calibration, double radius)
        {
            var outline = new List<vector>();
            for (int i = 0; i < 36; i++)
            {
                double a = 2 * Math.PI * i / 36;
                outline.Add(UV(calibration, radius * Math.Cos(a), radius * Math.Sin(a)));
            }
            return outline;
        }

        [Fact]
        public void Spline_surface_model_measures_an_outline_and_a_ruler_on_the_laser_surface()
        {
            var calibration = Calibration();
            using (var sdr = Record(calibration))
            {
                var model = new SplineSurfaceModel(sdr);
                Assert.Equal(SplineSurfaceModelError.None, model.LastError);

                var result = model.MeasureOutline(new[] { Circle(calibration, 15) }, polygon.ExtentMethod.LongestAxis)[0];

                Assert.False(result.HasError);
                Assert.InRange(result.Area.Value, 650, 760);            // pi * 15^2 mm^2 = 707
                Assert.InRange(result.Perimeter.Value, 88, 100);        // 2 * pi * 15 mm = 94
                Assert.InRange(result.MaxDepth.Value, -1, 1);           // the target is flat

                double? ruler = model.MeasureRuler(UV(calibration, -10, 0), UV(calibration, 10, 0));
                Assert.InRange(ruler.Value, 19, 21);
            }
        }

        [Fact]
        public void Spline_surface_model_without_laser_points_refines_no_path_and_checks_no_calibration()
        {
            var calibration = Calibration();
            var blank = new PixelArray(Width, Height);
            using (var sdr = new SDR_Star(calibration, new ScannerInfo((int)CameraModel.SilhouetteStar3MP, 1, "SN-1"), new Frame(blank),
                new Frame(blank), new Frame(blank), new Frame(blank)))
            {
                var model = new SplineSurfaceModel(sdr);
                Assert.Equal(SplineSurfaceModelError.TooFewLaser1Points, model.LastError);

                Assert.Empty(model.RefinePath(Circle(calibration, 15)));
                var image = new System.Drawing.Bitmap(Width, Height);
                Assert.True(double.IsNaN(model.CalibrationCheck(4, 100, ref image, out _)));
            }
        }

        [Fact]
        public void Spline_surface_model_finds_the_depth_of_a_bowl()
        {
            var calibration = Calibration();
            using (var sdr = Record(calibration, 4))
            {
                var model = new SplineSurfaceModel(sdr);

                var result = model.MeasureOutline(new[] { Circle(calibration, 22) }, polygon.ExtentMethod.LongestAxis)[0];

                Assert.False(result.HasError);
                Assert.InRange(result.MaxDepth.Value, 3.5, 4.5);
                Assert.True(result.Volume > 0);
            }
        }
    }
}
