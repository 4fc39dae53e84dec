using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Galtetec.Geometry;
using Silhouette.Processing.SurfaceModelling;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class PointcloudTests
    {
        private static void InGerman(System.Action action)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Structure_from_motion_model_reads_dot_decimals_under_a_comma_culture()
        {
            InGerman(() =>
            {
                var model = new StructureFromMotionModel("1 SIMPLE_RADIAL 640 480 500.5 320.5 240.5 0.01",
                    "1 1 0 0 0 0.5 0.25 1.5 1 a.jpg\n", "1 1.5 -2.25 3.125 255 0 0 0.5");

                var (point, error) = model.Pointcloud().PointsWithError[0];
                Assert.Equal(new[] { 1.5, -2.25, 3.125, 0.5 }, new[] { point.x, point.y, point.z, error });
            });
        }

        [Fact]
        public void Saved_points_keep_dot_decimals_under_a_comma_culture()
        {
            var file = Path.GetTempFileName();
            try
            {
                var cloud = new Pointcloud(new[] { (new vector(1.5, -2.25, 0.1), 0.5) });
                InGerman(() => cloud.SavePoints(file, Color.Red));

                Assert.Equal("1.5,-2.25,0.10000000000000001,255,0,0,0.5", File.ReadAllText(file).Trim());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
