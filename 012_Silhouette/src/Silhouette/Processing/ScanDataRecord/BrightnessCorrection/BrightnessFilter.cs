using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Galtetec.ImageProcessing;
using log4net;
using Silhouette.Common.Util;

namespace Silhouette.Processing.ScanDataRecord.BrightnessCorrection
{
    /// <summary>
    /// Brightness correction for composite images. Settings decide between two modes: stretching
    /// levels so the over-exposure threshold maps to 255, or scaling by a gain that moves the mean
    /// grey level toward a target.
    /// </summary>
    public static class BrightnessFilter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BrightnessFilter));

        /// <summary>
        /// Extracts the upper threshold to determine what pixels are over exposed. This method uses a portion
        ///  of pixels to make a threshold.
        /// </summary>
        private static int ExtractUpperThreshold(
            IReadOnlyList<int> pixelMaxValues,
            IBrightnessSettings settings)
        {
            // The setting gives the share of pixels treated as over-exposed, so its complement is
            // the percentile read from the sorted list. With 0.1 the threshold is the value at the
            // 99.9th percentile.
            decimal percentageOverExposed =
                100m
                - settings.BrightnessPercentageOverExposed;

            // Settings above 100 or below 0 give a percentile outside 0..100, and 99.9 is used in
            // that case.
            if (percentageOverExposed < 0 ||
                percentageOverExposed > 100m)
            {
                Log.WarnFormat("Invalid PercentageOverExposed setting. Using default");
                percentageOverExposed = 99.9m;
            }

            // Example: 10000 values at 99.9 percent give index 9990. The clamp below keeps 100
            // percent from indexing past the end. An empty list would still fail here.
            int index = (int)((pixelMaxValues.Count * percentageOverExposed) / 100m);
            return pixelMaxValues[Math.Min(index, pixelMaxValues.Count - 1)];
        }

        /// <summary>
        /// Caclulates the average gray level from the frame and uses it to determine the
        ///  gain boost needed to normalise the average gray level to the target value. Note that the pixel values
        ///  in the sdr are not really linear any longer (due to UV compensation), so you probably
        ///  don't want set a TargetAverageGrayLevel near rgb white (255)!
        /// </summary>
        public static double CalculateGainBoost(Frame frame, IBrightnessFilterSettings settings)
        {
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            int height = frame.Image.Height;
            int width = frame.Image.Width;

            // Only a centred rectangle is sampled, so dark borders and edges carry less weight in
            // the result. At 50 percent, a 2000x1000 image samples a 1000x500 rectangle starting
            // at (500, 250).
            decimal rectanglePercentage = settings.BrightnessRectanglePercentage;

            if (rectanglePercentage <= 0 || rectanglePercentage > 100m)
            {
                Log.Warn("Invalid brightness rectangle percentage. Using default.");
                rectanglePercentage = 50m;
            }

            // Math.Max keeps the rectangle at least one pixel wide and high on very small images.
            int rectWidth = Math.Max(1, (int)(width * rectanglePercentage / 100m));
            int rectHeight = Math.Max(1, (int)(height * rectanglePercentage / 100m));

            int rectX = (width - rectWidth) / 2;
            int rectY = (height - rectHeight) / 2;

            int yEnd = rectHeight + rectY;
            int xEnd = rectWidth + rectX;

            int count = 0;
            long pixelSum = 0;

            // Both loops use <, so the sample stays within the rectangle, as in
            // CalculateUpperThreshold.
            for (int x = rectX; x < xEnd; x++)
            {
                for (int y = rectY; y < yEnd; y++)
                {
                    pixel p = frame.Image[y, x];

                    pixelSum += p.r;
                    pixelSum += p.g;
                    pixelSum += p.b;

                    // Each channel is counted separately, so the average is per channel value and
                    // not per pixel.
                    count += 3;
                }
            }

            double averagePixelValue = (double)pixelSum / count;

            // A gain above 1 brightens the image. Example: a target of 128 over an average of 64
            // gives a gain of 2. An average of 0 gives infinity, which ApplyInPlace then clamps.
            return settings.TargetAverageGrayLevel / averagePixelValue;
        }

        /// <summary>
        /// Caclulates the upper threshold used to normalise the pixels that sit above the average, scaled sdr brightness. 
        /// </summary>
        public static int CalculateUpperThreshold(Frame frame, IBrightnessSettings settings)
        {
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            int upperThreshold;

            // The timing wrapper is disposed at the end of the block, so the logged time covers
            // sampling, sorting and the percentile.
            using (new StopwatchWrapper("Calculating threshold", Log, true))
            {
                int height = frame.Image.Height;
                int width = frame.Image.Width;

                decimal rectanglePercentage = settings.BrightnessRectanglePercentage;

                if (rectanglePercentage <= 0 || rectanglePercentage > 100m)
                {
                    Log.Warn("Invalid brightness rectangle percentage. Using default.");
                    rectanglePercentage = 50m;
                }

                int rectW = Math.Max(1, (int)((decimal)width * rectanglePercentage / 100m));
                int rectH = Math.Max(1, (int)((decimal)height * rectanglePercentage / 100m));

                int rectX = (width - rectW) / 2;
                int rectY = (height - rectH) / 2;

                int yEnd = rectH + rectY;
                int xEnd = rectW + rectX;

                // We attempt to build a list of the max pixel values without spending too much processing time.
                // We also don't need to take every pixel into account.  So we step trough to find max values.
                int exposureValuesToExtract = rectW / 2 * (rectH / 2);
                var pixelMaxValues = new List<int>(exposureValuesToExtract);

                for (int x = rectX; x < xEnd; x = x + 2)
                {
                    for (int y = rectY; y < yEnd; y = y + 2)
                    {
                        pixel p = frame.Image[y, x];
                        // The brightest channel stands for the pixel, so a single saturated
                        // channel counts as over-exposed.
                        byte maxValue = Math.Max(p.r, Math.Max(p.g, p.b));
                        pixelMaxValues.Add(maxValue);
                    }
                }

                // ExtractUpperThreshold reads a percentile by index, so the list must be sorted
                // ascending first.
                pixelMaxValues.Sort();

                upperThreshold = ExtractUpperThreshold(pixelMaxValues, settings);
            }

            return upperThreshold;
        }

        /// <summary>
        /// Uses the given frame to determine brightness changes, which are then applied to the given composite image.
        /// Here we implement the main body of the brightness correction method - the beginning of the process to generate
        /// SDR's with well scaled brightness is here.  What we essentially need to do is find any incorrectly exposed pixels,
        /// and create a lookup medium between 0, to the incorrect exposures value.  We then use this median to rescale the
        /// sdr brightness, all done in this function.
        /// </summary>
        public static void ApplyInPlace(
            Bitmap composite,
            Frame texture,
            IBrightnessFilterSettings brightnessSettings)
        {
            if (composite == null)
                throw new ArgumentNullException(nameof(composite));
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));
            if (brightnessSettings == null)
                throw new ArgumentNullException(nameof(brightnessSettings));

            if (!brightnessSettings.BrightnessCorrectionEnabled)
            {
                Log.Debug("Brightness settings disabled - not applied");
                return;
            }

            int upperThreshold = CalculateUpperThreshold(texture, brightnessSettings);

            // The threshold comes from byte values, so it always lies in 0..255. A threshold of 0
            // would still pass this check, and the divisions below would then give infinity.
            if (upperThreshold < 0 || upperThreshold > 255)
                throw new ArgumentOutOfRangeException(nameof(upperThreshold));

            if (brightnessSettings.ApplyAverageGrayLevelGainBoost)
            {
                double gainBoost = CalculateGainBoost(texture, brightnessSettings);
                // This is the largest gain that keeps the threshold pixel at or below 255.
                // Example: a threshold of 200 gives 1.275.
                double upperThresholdGain = 255d / (double)upperThreshold;

                // Clamp gain so we don't exceed available headroom.
                if (gainBoost > upperThresholdGain)
                    gainBoost = upperThresholdGain;

                // A gain above 2.5 means the image is too dark to boost usefully, and it is left
                // unchanged.
                if (gainBoost <= 2.5)
                {
                    byte[] pixelLookup = CalculateGainBoostPixelLookupTable(gainBoost);
                    UpdateBitmapPixels(composite, pixelLookup);
                    Log.DebugFormat("Brightness filter applied with gain boost. Threshold: '{0}'", gainBoost);
                    return;
                }

                Log.DebugFormat("Brightness filter not applied. Sdr is too dark. GainBoost: '{0}'", gainBoost);
            }
            else
            {
                // A threshold of 2.5 gives a limit of 102, so stretching happens only when the
                // threshold is 102 or more. That caps the stretch factor at 255/102, which is 2.5.
                int upperThresholdLimit = CalculateUpperThresholdLimit(brightnessSettings.BrightnessCorrectionThreshold);

                if (upperThreshold >= upperThresholdLimit)
                {
                    byte[] pixelLookup = CalculateUpperThresholdPixelLookupTable(upperThreshold);
                    UpdateBitmapPixels(composite, pixelLookup);
                    Log.DebugFormat("Brightness filter applied. Threshold: '{0}'", upperThreshold);
                    return;
                }

                Log.DebugFormat("Brightness filter not applied. Sdr is too dark. Threshold: '{0}'", upperThreshold);
            }
        }

        /// <summary>
        /// Converts the maximum stretch factor into the lowest threshold that may be stretched.
        /// Negative factors, and factors below 1, give results outside 0..255 and fall back to 102.
        /// </summary>
        private static int CalculateUpperThresholdLimit(decimal brightnessCorrectionThreshold)
        {
            // Treat 0 as -1 to avoid division by zero
            if (brightnessCorrectionThreshold == 0)
                brightnessCorrectionThreshold = -1;

            int correctionLimit = (int)(255m / brightnessCorrectionThreshold);
            if (correctionLimit < 0 || correctionLimit > 255)
            {
                Log.Warn("Invalid brightness correction threshold. Using default.");
                correctionLimit = 102;
            }

            return correctionLimit;
        }

        // we use the pixel lookup table here as we only want to transform the pixel info once,
        // we don't technically have anything to do with the frame
        private static unsafe void UpdateBitmapPixels(Bitmap bitmap, byte[] pixelLookup)
        {
            using (new StopwatchWrapper("Applying filter", Log, true))
            {
                var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                BitmapData bitmapData = null;
                try
                {
                    // Locking as 24bpp RGB makes every pixel three bytes. Each channel then goes
                    // through the same table, so pixel order does not matter.
                    bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    int scanLineSize = bitmap.Width * 3;
                    // Stride can include padding at the end of each row. That padding is skipped
                    // rather than remapped.
                    int offset = bitmapData.Stride - scanLineSize;
                    byte* srcImageLocation = (byte*)bitmapData.Scan0.ToPointer();

                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        for (int x = 0; x < scanLineSize; x++)
                        {
                            // set the new pixel value and move to the next pixel in memory
                            *srcImageLocation = pixelLookup[*srcImageLocation];
                            srcImageLocation++;
                        }

                        srcImageLocation += offset;
                    }
                }
                finally
                {
                    // The bitmap is unlocked even if the loop throws, because a bitmap left locked
                    // cannot be locked again.
                    if (bitmapData != null)
                        bitmap.UnlockBits(bitmapData);
                }
            }
        }

        /// <summary>
        /// this function builds an array of bytes, with values representing, pixel colours. This look up table
        /// transforms the original pixel values into the new scaled pixel values.
        /// </summary>
        private static byte[] CalculateUpperThresholdPixelLookupTable(double upperThreshold)
        {
            var pixelLookup = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // Values at or above the threshold map to 255. Example: with a threshold of 200,
                // an input of 100 gives 128.
                pixelLookup[i] = (byte)Math.Min(255, Math.Round((255 * i) / upperThreshold));
            }
            return pixelLookup;
        }

        /// <summary>
        /// this function builds an array of bytes, with values representing, pixel colours. This look up table
        /// transforms the original pixel values into the new scaled pixel values.
        /// </summary>
        private static byte[] CalculateGainBoostPixelLookupTable(double gainBoost)
        {
            var pixelLookup = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // Example: with a gain of 1.5, an input of 100 gives 150, and anything 170 or
                // above saturates at 255.
                pixelLookup[i] = (byte)Math.Min(255, Math.Round(i * gainBoost));
            }
            return pixelLookup;
        }
    }
}
