using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Galtetec.Compression
{
    /// <summary>
    /// Saves bitmaps as JPEG (with a chosen quality) or PNG, and swaps colour channels in place.
    /// </summary>
    public static class JPEGUtil
    {
        public static void SaveJPEG(Bitmap image, Stream stream, int quality)
        {
            // First throws when no JPEG encoder is installed.
            var encoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            {
                // The Quality parameter takes a long; GDI+ JPEG quality runs from 0 to 100.
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                image.Save(stream, encoder, parameters);
            }
        }

        public static void SaveJPEG(Bitmap image, string filename, int quality)
        {
            // FileMode.Create overwrites an existing file.
            using (var stream = new FileStream(filename, FileMode.Create))
            {
                SaveJPEG(image, stream, quality);
            }
        }

        public static void SavePng(Bitmap image, Stream stream)
        {
            image.Save(stream, ImageFormat.Png);
        }

        /// <summary>Writes PNG when emitPng is set, otherwise JPEG at quality 90.</summary>
        public static void Save(Bitmap image, Stream stream, bool emitPng)
        {
            if (emitPng)
                SavePng(image, stream);
            else
                SaveJPEG(image, stream, 90);
        }

        /// <summary>Swaps the red and blue channel of every pixel of the bitmap.</summary>
        public static unsafe void SwapRedAndBlueChannels(Bitmap bmp)
        {
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Locking as Format24bppRgb gives 3 bytes per pixel whatever the bitmap's own format.
            // In memory the order is blue, green, red, so swapping bytes 0 and 2 swaps the
            // channels.
            var data = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < data.Height; y++)
                {
                    // Rows are padded, so Stride can exceed 3 * Width; rows must be reached
                    // through Stride. The long keeps y * Stride from overflowing.
                    byte* row = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (int x = 0; x < data.Width; x++)
                    {
                        byte t = row[3 * x];
                        row[3 * x] = row[3 * x + 2];
                        row[3 * x + 2] = t;
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }
    }
}
