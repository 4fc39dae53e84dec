using System.Drawing;
using Silhouette.Processing.ImageProcessing;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class FiducialTests
    {
        private static Bitmap GreyImage(int width, int height)
        {
            // A plain mid-grey fill, with no green in it.
            var bmp = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bmp.SetPixel(x, y, Color.FromArgb(128, 128, 128));
            return bmp;
        }

        [Fact]
        public void LocateFiducial_finds_a_green_dot()
        {
            using (var bmp = GreyImage(200, 150))
            {
                for (int y = 0; y < 150; y++)
                    for (int x = 0; x < 200; x++)
                        if ((x - 120) * (x - 120) + (y - 60) * (y - 60) <= 15 * 15)
                            bmp.SetPixel(x, y, Color.FromArgb(0, 255, 0));

                var fiducial = Fiducial.LocateFiducial(bmp);

                Assert.True(fiducial.Valid);
                // The centre is checked to one decimal place.
                Assert.Equal(120, fiducial.Center.X, 1);
                Assert.Equal(60, fiducial.Center.Y, 1);
                Assert.InRange(fiducial.Width, 30, 32);
            }
        }

        [Fact]
        public void LocateFiducial_on_an_image_without_a_dot_is_not_valid()
        {
            using (var bmp = GreyImage(100, 80))
            {
                var fiducial = Fiducial.LocateFiducial(bmp);

                Assert.False(fiducial.Valid);
            }
        }

        [Fact]
        public void LocateFiducial_takes_the_smaller_of_two_dots()
        {
            using (var bmp = GreyImage(200, 150))
            {
                for (int y = 0; y < 150; y++)
                    for (int x = 0; x < 200; x++)
                        if ((x - 60) * (x - 60) + (y - 40) * (y - 40) <= 15 * 15 || (x - 140) * (x - 140) + (y - 105) * (y - 105) <= 10 * 10)
                            bmp.SetPixel(x, y, Color.FromArgb(0, 255, 0));

                var fiducial = Fiducial.LocateFiducial(bmp);

                Assert.True(fiducial.Valid);
                Assert.Equal(140, fiducial.Center.X, 1);
                Assert.Equal(105, fiducial.Center.Y, 1);
            }
        }
    }
}
