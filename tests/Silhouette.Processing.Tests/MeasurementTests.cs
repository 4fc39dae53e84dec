using System;
using System.Collections.Generic;
using System.Drawing;
using Galtetec.Geometry;
using Silhouette.Processing.Camera;
using Silhouette.Processing.SurfaceModelling;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class MeasurementTests
    {
        [Fact]
        public void Scaled_image_model_measures_outline_and_ruler_in_millimetres()
        {
            // 200 x 100 pixels at 0.5 mm per pixel. Outline and ruler points are fractions of the
            // image size.
            var model = new ScaledImageModel(new Size(200, 100), 0.5);
            var square = new List<vector> { new vector(0.25, 0.25), new vector(0.75, 0.25), new vector(0.75, 0.75), new vector(0.25, 0.75) };

            var result = model.MeasureOutline(new[] { square }, polygon.ExtentMethod.LongestAxis)[0];

            // 100 x 50 pixels at 0.5 mm per pixel.
            Assert.Equal(1250.0, result.Area.Value, 6);
            // A perimeter of 2 * (100 + 50) pixels times 0.5 gives 150.
            Assert.Equal(150.0, result.Perimeter.Value, 6);
            // A flat scaled image has no depth.
            Assert.Null(result.MaxDepth);
            // The ruler crosses the full 200 pixels, which is 100 mm.
            Assert.Equal(100.0, model.MeasureRuler(new vector(0.0, 0.5), new vector(1.0, 0.5)).Value, 6);
        }

        [Fact]
        public void Scaled_image_model_without_a_valid_scale_reports_a_measurement_error()
        {
            // With a NaN scale, measurements come back null and the outline carries an error.
            var model = new ScaledImageModel(new Size(200, 100), double.NaN);
            var square = new List<vector> { new vector(0.25, 0.25), new vector(0.75, 0.25), new vector(0.75, 0.75), new vector(0.25, 0.75) };

            var result = model.MeasureOutline(new[] { square }, polygon.ExtentMethod.LongestAxis)[0];

            Assert.Null(result.Area);
            Assert.Contains(BoundaryError.ModelMeasurementError, result.Errors);
            Assert.Null(model.MeasureRuler(new vector(0.0, 0.5), new vector(1.0, 0.5)));
        }

        private static readonly CameraParameters Camera = new CameraParameters(200, 150, 200, 200, 100, 75);

        // A flat surface 100 mm in front of the camera (which looks down -z) with a 5 mm deep bowl of
        // radius 15 mm at the centre.
        private static Pointcloud Bowl()
        {
            var points = new List<vector>();
            for (double y = -36; y <= 36; y += 1.5)
            {
                for (double x = -48; x <= 48; x += 1.5)
                {
                    double r2 = x * x + y * y;
                    // A paraboloid: 5 deep at the centre, 0 at r = 15, and flat beyond.
                    double depth = r2 < 225 ? 5 * (1 - r2 / 225) : 0;
                    points.Add(new vector(x, y, -100 - depth));
                }
            }
            return new Pointcloud(points);
        }

        private static List<vector> CircleUV(double radius)
        {
            var outline = new List<vector>();
            for (int i = 0; i < 36; i++)
            {
                double a = 2 * Math.PI * i / 36;
                // Outline points lie on the flat part at z = -100 and are taken through image
                // location to uv.
                vector loc = Camera.CameraXYZ2Loc(new vector(radius * Math.Cos(a), radius * Math.Sin(a), -100));
                outline.Add(Camera.Loc2UV(loc));
            }
            return outline;
        }

        [Fact]
        public void Cap_surface_model_measures_area_perimeter_and_depth_of_an_outline()
        {
            var model = new CapSurfaceModel(Camera, Bowl(), new CapSurfaceModelParameters());

            // A radius of 20 encloses the whole bowl of radius 15.
            var result = model.MeasureOutline(new[] { CircleUV(20) }, polygon.ExtentMethod.LongestAxis)[0];

            Assert.False(result.HasError);
            Assert.InRange(result.Area.Value, 1200, 1300);          // pi * 20^2 = 1257
            Assert.InRange(result.Perimeter.Value, 120, 130);       // 2 * pi * 20 = 126
            Assert.InRange(result.MaxDepth.Value, 4, 6);            // the bowl is 5 deep
            Assert.InRange(result.Volume.Value, 1500, 2000);        // 5 * pi * 15^2 / 2 = 1767
        }

        [Fact]
        public void Cap_surface_model_measures_a_ruler_across_the_surface()
        {
            var model = new CapSurfaceModel(Camera, Bowl(), new CapSurfaceModelParameters());
            vector start = Camera.Loc2UV(Camera.CameraXYZ2Loc(new vector(-40, 30, -100)));
            vector end = Camera.Loc2UV(Camera.CameraXYZ2Loc(new vector(40, 30, -100)));

            double? length = model.MeasureRuler(start, end);

            // At y = 30 the ruler stays outside the bowl, so it runs 80 mm across flat surface.
            Assert.InRange(length.Value, 78, 82);
        }
    }
}
