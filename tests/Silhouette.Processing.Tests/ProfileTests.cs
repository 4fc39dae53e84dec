using Galtetec.ImageProcessing;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class ProfileTests
    {
        // A red line three pixels wide centred on the column, on a grey background.
        private static PixelArray LineImage(int column, byte red, int dimFrom = -1, int dimTo = -1)
        {
            var image = new PixelArray(200, 100);
            for (int y = 0; y < 100; y++)
            {
                for (int x = 0; x < 200; x++)
                {
                    bool line = x >= column - 1 && x <= column + 1;
                    byte r = line ? (y >= dimFrom && y < dimTo ? (byte)70 : red) : (byte)60;
                    image[y, x] = new pixel(r, 60, 60);
                }
            }
            return image;
        }

        [Fact]
        public void DetectOnRows_finds_the_laser_line_centre_on_each_row()
        {
            using (var image = LineImage(100, 255))
            {
                var points = Profile.DetectOnRows(image, 0.01);

                Assert.Equal(100, points.Count);
                Assert.All(points, p => Assert.Equal(100.5 / 200, p.x, 9));
                Assert.Equal(0.5 / 100, points[0].y, 9);
                Assert.Equal(99.5 / 100, points[99].y, 9);
            }
        }

        [Fact]
        public void Rows_below_the_threshold_and_lines_in_the_reference_give_no_points()
        {
            using (var image = LineImage(100, 255, 10, 20))
            using (var reference = LineImage(100, 255))
            {
                // Rows 10..19 peak at 10 over the background, under the absolute threshold of 16.
                Assert.Equal(90, Profile.DetectOnRows(image, 0.01).Count);

                // The same line in the reference image is subtracted away.
                Assert.Empty(Profile.DetectOnRows(image, reference, 0.01));
            }
        }
    }
}
