/*
 * Draws a bitmap stretched to any rectangle as a nine-patch. Pixels before column cx and row cy
 * form the left and top fixed parts, and the single column cx and row cy are stretched to fill the
 * edges and centre. Everything from cx and cy onward forms the right and bottom parts at natural
 * size. The instance owns its Bitmap and releases it in Dispose.
 */
using System;
using System.Drawing;

namespace Silhouette.Connect.UI.Components
{
    public sealed class NinePatchBitmap : IDisposable
    {
        private Bitmap bmp;
        /// <summary>
        /// Split column: source x below cx is the fixed left part, and column cx itself is the one
        /// stretched across the middle; cy plays the same role for rows.
        /// </summary>
        private int cx;
        private int cy;

        /// <summary>
        /// Loads the bitmap from a file path and hands it to the other constructor, so this
        /// instance owns the Bitmap it created.
        /// </summary>
        public NinePatchBitmap(string filename, int cx, int cy) : this(new Bitmap(filename), cx, cy)
        {
        }

        public NinePatchBitmap(Bitmap bmp, int cx, int cy)
        {
            this.bmp = bmp;
            this.cx = cx;
            this.cy = cy;
        }

        /// <summary>
        /// Each piece maps a source rectangle onto a destination. The stretched spans are the
        /// bounds size minus the bitmap size, so the three pieces of a row add up to bounds.Width.
        /// For a 41-pixel-wide bitmap with cx = 20 in 100-pixel bounds, the row is left 20, stretch
        /// 59, right 21. The spans are non-negative only when the bounds are at least as large as
        /// the bitmap.
        /// </summary>
        public void Draw(Graphics g, Rectangle bounds)
        {
            // Top left
            g.DrawImage(bmp, new Rectangle(bounds.Left, bounds.Top, cx, cy),
                new Rectangle(0, 0, cx, cy), GraphicsUnit.Pixel);

            // Top edge
            g.DrawImage(bmp,
                new Rectangle(bounds.Left + cx, bounds.Top, bounds.Width - bmp.Width, cy),
                new Rectangle(cx, 0, 1, cy), GraphicsUnit.Pixel);

            // Top right
            g.DrawImage(bmp, new Rectangle((bounds.Right - (bmp.Width - cx)), bounds.Top, bmp.Width - cx, cy),
                new Rectangle(cx, 0, bmp.Width - cx, cy), GraphicsUnit.Pixel);

            // Right edge
            g.DrawImage(bmp,
                new Rectangle((bounds.Right - (bmp.Width - cx)), bounds.Top + cy, bmp.Width - cx, bounds.Height - bmp.Height),
                new Rectangle(cx, cy, bmp.Width - cx, 1), GraphicsUnit.Pixel);

            // Bottom right
            g.DrawImage(bmp,
                new Rectangle((bounds.Right - (bmp.Width - cx)), bounds.Bottom - (bmp.Height - cy), bmp.Width - cx, bmp.Height - cy),
                new Rectangle(cx, cy, bmp.Width - cx, bmp.Height - cy), GraphicsUnit.Pixel);

            // Bottom edge
            g.DrawImage(bmp, new Rectangle(bounds.Left + cx, bounds.Bottom - bmp.Height + cy, bounds.Width - bmp.Width, bmp.Height - cy),
                new Rectangle(cx, cy, 1, bmp.Height - cy), GraphicsUnit.Pixel);

            // Bottom left
            g.DrawImage(bmp, new Rectangle(bounds.Left, bounds.Bottom - (bmp.Height - cy), cx, bmp.Height - cy), new Rectangle(0, cy, cx, bmp.Height - cy), GraphicsUnit.Pixel);

            // Left edge
            g.DrawImage(bmp,
                new Rectangle(bounds.Left, bounds.Top + cy, cx, bounds.Height - bmp.Height),
                new Rectangle(0, cy, cx, 1), GraphicsUnit.Pixel);

            // Center
            g.DrawImage(bmp,
                new Rectangle(bounds.Left + cx, bounds.Top + cy, bounds.Width - bmp.Width, bounds.Height - bmp.Height),
                new Rectangle(cx, cy, 1, 1), GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Disposes the owned bitmap and nulls the field, so a second call does nothing; Draw must
        /// not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            if (bmp != null)
            {
                bmp.Dispose();
                bmp = null;
            }

            GC.SuppressFinalize(this);
        }
    }
}
