using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PridaDex.Debugging
{
    /// <summary>
    /// Reduces a bitmap, in place, to at most maxColors colours so the screenshot compresses well.
    /// Colours are grouped by their top bits per channel (at most maxColorBits); fewer bits are
    /// kept until the groups fit, and each pixel takes the average colour of its group.
    /// </summary>
    public class ImageQuantizer
    {
        private readonly int _maxColors;
        private readonly int _maxColorBits;

        public ImageQuantizer(int maxColors, int maxColorBits)
        {
            _maxColors = maxColors;
            _maxColorBits = Math.Max(1, Math.Min(8, maxColorBits));
        }

        public Bitmap Quantize(Bitmap image)
        {
            Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
            BitmapData data = image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                int[] pixels = new int[image.Width * image.Height];
                // Rows are copied one by one because the stride may be larger than the row.
                for (int y = 0; y < image.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * image.Width, image.Width);

                int bits = _maxColorBits;
                Dictionary<int, long[]> groups = Group(pixels, bits);
                while (groups.Count > _maxColors && bits > 1)
                {
                    bits--;
                    groups = Group(pixels, bits);
                }

                Dictionary<int, int> palette = new Dictionary<int, int>();
                foreach (KeyValuePair<int, long[]> g in groups)
                {
                    long n = g.Value[3];
                    palette[g.Key] = unchecked((int)0xFF000000) | (int)(g.Value[0] / n) << 16 | (int)(g.Value[1] / n) << 8 | (int)(g.Value[2] / n);
                }
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = palette[Key(pixels[i], bits)];

                for (int y = 0; y < image.Height; y++)
                    Marshal.Copy(pixels, y * image.Width, data.Scan0 + y * data.Stride, image.Width);
            }
            finally
            {
                image.UnlockBits(data);
            }
            return image;
        }

        private static int Key(int argb, int bits)
        {
            int shift = 8 - bits;
            int r = (argb >> 16 & 0xFF) >> shift, g = (argb >> 8 & 0xFF) >> shift, b = (argb & 0xFF) >> shift;
            return r << 16 | g << 8 | b;
        }

        private static Dictionary<int, long[]> Group(int[] pixels, int bits)
        {
            Dictionary<int, long[]> groups = new Dictionary<int, long[]>();
            foreach (int p in pixels)
            {
                int key = Key(p, bits);
                long[] sum;
                if (!groups.TryGetValue(key, out sum))
                    groups[key] = sum = new long[4];
                sum[0] += p >> 16 & 0xFF;
                sum[1] += p >> 8 & 0xFF;
                sum[2] += p & 0xFF;
                sum[3]++;
            }
            return groups;
        }
    }
}
