using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Scales an image down to fit a box, keeping its proportions; an image that already fits is
    /// copied at its own size.
    /// </summary>
    public static class ImageResizer
    {
        /// <summary>
        /// The caller owns the returned Bitmap.
        /// </summary>
        public static Bitmap ResizeImage(System.Drawing.Image image, int maxWidth, int maxHeight)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            var scale = Math.Min(1.0, Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height));
            var width = Math.Max(1, (int)Math.Round(image.Width * scale));
            var height = Math.Max(1, (int)Math.Round(image.Height * scale));

            var resized = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(resized))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, width, height);
            }

            return resized;
        }
    }
}
