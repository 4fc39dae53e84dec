using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Galtetec.Geometry;
using Silhouette.Api.Image.BoundaryDetection;
using Silhouette.Processing.BoundaryDetection;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The DFU method of wound boundary detection, on a made-up image: a wound-coloured ellipse
    /// on skin.
    /// </summary>
    public class BoundaryDetectionTests
    {
        /// <summary>
        /// The wound ellipse is centred in the 200 x 150 test image and spans x 60..140 and y
        /// 50..100. The cropping region (0.1..0.9) covers x 20..180 and y 15..135, so the whole
        /// ellipse lies inside it.
        /// </summary>
        private const int Cx = 100, Cy = 75, Rx = 40, Ry = 25;

        [Fact]
        public void The_DFU_method_outlines_the_wound_inside_the_cropping_region()
        {
            using (var bitmap = WoundImage(200, 150))
            {
                // Cropping corners are fractions of the image size, not pixels.
                var cropping = new List<vector> { new vector(0.1, 0.1), new vector(0.9, 0.1), new vector(0.9, 0.9), new vector(0.1, 0.9) };

                var result = new DfuBoundaryDetection().Execute(bitmap, cropping, new DFUSettings());

                Assert.True(result.Success, result.ProcessingMessage);
                Assert.True(result.Boundary.Count >= 8);
                Assert.All(result.Boundary, p =>
                {
                    // Normalised radius: exactly 1 on the drawn ellipse, below 1 inside it and
                    // above 1 outside.
                    double dx = (p.X - Cx) / Rx, dy = (p.Y - Cy) / Ry;
                    // A 15% band allows about 6 px of error across the wide axis and about 3.75 px
                    // along the narrow one.
                    Assert.InRange(System.Math.Sqrt(dx * dx + dy * dy), 0.85, 1.15);
                });
            }
        }

        [Fact]
        public void An_image_without_a_wound_gives_no_boundary_and_says_why()
        {
            using (var bitmap = new Bitmap(200, 150))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    // This is the same skin colour WoundImage paints outside the ellipse, so no
                    // pixel has the wound colour.
                    g.Clear(Color.FromArgb(200, 180, 160));
                }

                var result = new DfuBoundaryDetection().Execute(bitmap, new List<vector> { new vector(0.1, 0.1), new vector(0.9, 0.1), new vector(0.9, 0.9), new vector(0.1, 0.9) }, new DFUSettings());

                Assert.False(result.Success);
                Assert.Empty(result.Boundary);
                Assert.False(string.IsNullOrEmpty(result.ProcessingMessage));
            }
        }

        private static Bitmap WoundImage(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // The cast matters. In integer arithmetic (130 - 100) / 40 would be 0, and the
                    // ellipse would come out as a blocky band.
                    double dx = (x - Cx) / (double)Rx, dy = (y - Cy) / (double)Ry;
                    bitmap.SetPixel(x, y, dx * dx + dy * dy <= 1 ? Color.FromArgb(150, 40, 40) : Color.FromArgb(200, 180, 160));
                }
            }
            return bitmap;
        }
    }
}
