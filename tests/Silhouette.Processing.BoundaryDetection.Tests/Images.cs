using System.Drawing;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    internal static class Images
    {
        /// <summary>
        /// The wound is darker than the skin in every channel.
        /// </summary>
        public static readonly Color Skin = Color.FromArgb(200, 180, 160);
        public static readonly Color Wound = Color.FromArgb(150, 40, 40);

        /// <summary>Skin-coloured image with a wound-coloured ellipse centred at (cx, cy).</summary>
        public static Bitmap WoundImage(int width, int height, int cx, int cy, int rx, int ry)
        {
            // Radii of 0 give no wound pixels at all (see the division in the loop).
            var bmp = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    double dx = (x - cx) / (double)rx, dy = (y - cy) / (double)ry;
                    bmp.SetPixel(x, y, dx * dx + dy * dy <= 1 ? Wound : Skin);
                }
            return bmp;
        }
    }
}
