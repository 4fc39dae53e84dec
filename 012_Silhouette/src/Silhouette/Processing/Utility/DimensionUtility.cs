/*
 * Fits a requested width and height, each first clamped to the image's own size, into a size that
 * keeps the image's aspect ratio.
 */
using System;
using System.Drawing;

namespace Silhouette.Processing.Utility
{
    class DimensionUtility
    {
        public static Size ValidateRequestedSize(int requestedWidth, int requestedHeight, Size imageSize)
        {
            var requestedWidth_t = Math.Min(requestedWidth, imageSize.Width);
            var requestedHeight_t = Math.Min(requestedHeight, imageSize.Height);
            var requestedAspectAdjusted = (double)requestedWidth_t / requestedHeight_t;
            var originalAspect = (double)imageSize.Width / imageSize.Height;

            double ratio;
            // The tighter side sets the scale. A 4000x3000 image asked for 800x800 has a requested
            // aspect of 1, below 1.33, so ratio is 800/4000 and the result is 800x600.
            if (requestedAspectAdjusted > originalAspect)
            {
                ratio = (double)requestedHeight_t / imageSize.Height;
            }
            else
            {
                ratio = (double)requestedWidth_t / imageSize.Width;
            }

            return new Size((int)(imageSize.Width * ratio), (int)(imageSize.Height * ratio));
        }
    }
}
