using System.Drawing;
using Galtetec.ImageProcessing;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Processing.ScanDataRecord.BrightnessCorrection;
using Silhouette.Processing.ScanDataRecord.ColorCorrection;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class ImageCorrectionTests
    {
        private static Bitmap Filled(Color color)
        {
            var bmp = new Bitmap(40, 30, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    bmp.SetPixel(x, y, color);
            return bmp;
        }

        /// <summary>
        /// PixelArray is indexed [y, x]: 40 wide, 30 high, all one grey level.
        /// </summary>
        private static Frame Texture(byte level)
        {
            var image = new PixelArray(40, 30);
            for (int y = 0; y < 30; y++)
                for (int x = 0; x < 40; x++)
                    image[y, x] = new pixel(level);
            return new Frame(image);
        }

        [Fact]
        public void Brightness_filter_stretches_the_composite_to_the_texture_threshold()
        {
            // The settings are static, so they are reset first to keep changes from other tests
            // out.
            BrightnessSettings.Reset();
            using (var composite = Filled(Color.FromArgb(100, 50, 200)))
            using (var texture = Texture(200))
            {
                // 200 is above the 255 / 2.5 limit, so the scale is 255 / 200: 100 gives 127.5,
                // shown as 128, and 50 gives 63.75, shown as 64.
                BrightnessFilter.ApplyInPlace(composite, texture, BrightnessSettings.Get(CameraModel.SilhouetteStar3MP));

                // 255 * value / 200, capped at 255.
                Assert.Equal(Color.FromArgb(128, 64, 255).ToArgb(), composite.GetPixel(5, 5).ToArgb());
            }
        }

        [Fact]
        public void Brightness_filter_leaves_dark_textures_and_boosts_star2_by_average_gray()
        {
            BrightnessSettings.Reset();
            using (var composite = Filled(Color.FromArgb(100, 50, 20)))
            using (var texture = Texture(80))
            {
                // 80 is below the limit 255 / 2.5 = 102, so nothing is stretched.
                BrightnessFilter.ApplyInPlace(composite, texture, BrightnessSettings.Get(CameraModel.SilhouetteStar3MP));
                Assert.Equal(Color.FromArgb(100, 50, 20).ToArgb(), composite.GetPixel(5, 5).ToArgb());
            }

            using (var composite = Filled(Color.FromArgb(100, 50, 20)))
            using (var texture = Texture(64))
            {
                // Star 2 boosts the average gray 64 to the target 128: a gain of 2.
                BrightnessFilter.ApplyInPlace(composite, texture, BrightnessSettings.Get(CameraModel.SilhouetteStarM2));
                Assert.Equal(Color.FromArgb(200, 100, 40).ToArgb(), composite.GetPixel(5, 5).ToArgb());
            }
        }

        [Fact]
        public void Gain_boost_samples_only_the_centre_rectangle()
        {
            // Star 2 samples the centred 25 percent: columns 15 to 24 and rows 11 to 17.
            var image = new PixelArray(40, 30);
            for (int y = 0; y < 30; y++)
                for (int x = 0; x < 40; x++)
                    image[y, x] = new pixel(x >= 15 && x < 25 && y >= 11 && y < 18 ? (byte)64 : (byte)255);

            // The 10 x 7 centre is 64 and the border 255. Gain 2 = 128 / 64 holds only if the
            // border is ignored.
            Assert.Equal(2.0, BrightnessFilter.CalculateGainBoost(new Frame(image), BrightnessSettings.Get(CameraModel.SilhouetteStarM2)));
        }

        [Fact]
        public void Colour_correction_applies_the_channel_polynomials_only_when_enabled()
        {
            // The settings are static; the finally block resets them again so the override below
            // does not reach other tests.
            ColorCorrectionFilter.Reset();
            try
            {
                using (var composite = Filled(Color.FromArgb(100, 50, 250)))
                {
                    ColorCorrectionFilter.ApplyInPlaceIfEnabled(composite, CameraModel.SilhouetteStar3MP);
                    // The default settings leave correction off for this model.
                    Assert.Equal(Color.FromArgb(100, 50, 250).ToArgb(), composite.GetPixel(1, 1).ToArgb());
                }

                // Constant 10 and linear 1: each value v becomes v + 10.
                var plusTen = new ColorCorrectionCoefficients(10, 1, 0, 0, 0);
                ColorCorrectionFilter.Settings = model => model == CameraModel.SilhouetteStar5MP
                    ? new ColorCorrectionSettings(true, plusTen, null, plusTen)
                    : null;

                using (var composite = Filled(Color.FromArgb(100, 50, 250)))
                {
                    ColorCorrectionFilter.ApplyInPlaceIfEnabled(composite, CameraModel.SilhouetteStar5MP);
                    // Red and blue gain 10 (blue clamps at 255); green keeps the identity.
                    Assert.Equal(Color.FromArgb(110, 50, 255).ToArgb(), composite.GetPixel(1, 1).ToArgb());
                }
            }
            finally
            {
                ColorCorrectionFilter.Reset();
            }
        }
    }
}
