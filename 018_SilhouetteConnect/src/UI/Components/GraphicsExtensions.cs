/*
 * Static GDI+ helpers for owner-drawn controls. They draw an image in greyscale, build
 * rounded-rectangle paths and measure the box a string occupies when drawn. GetRoundRectWithArrow
 * builds the item shapes that NinePatchListBox fills, with an optional triangular pointer on one
 * side and square corners where an item joins neighbours of the same group. GetRoundRect gives a
 * plain rounded outline, which NinePatchListBox strokes. Each path method returns a new
 * GraphicsPath to the caller.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Components
{
    static class GraphicsExtensions
    {
        public static void DrawGreyscaleImage(this Graphics g, Image image, Rectangle bounds)
        {
            var atrr = new ImageAttributes();
            // Each output colour channel becomes 0.3R + 0.59G + 0.11B of the source pixel, so red,
            // green and blue come out equal (grey) while alpha passes through unchanged; for
            // example a pure red pixel (255,0,0) becomes about 77,77,77.
            var clrMatrix = new ColorMatrix(
                new[] {
                      new float[] {0.3F, 0.3F, 0.3F, 0, 0},
                      new float[] {0.59F, 0.59F, 0.59F, 0, 0},
                      new float[] {0.11F, 0.11F, 0.11F, 0, 0},
                      new float[] {0, 0, 0, 1, 0},
                      new float[] {0, 0, 0, 0, 1}
                  });
            atrr.SetColorMatrix(clrMatrix);
            // Draws the whole source image, measured in pixels, scaled into bounds through the
            // greyscale attributes.
            g.DrawImage(image, bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, atrr);
        }

        /// <summary>
        /// Builds a clockwise closed path around rect. With a Left or Right arrow the body is
        /// narrowed by radius on that side, so the triangle, radius deep and 2*radius tall, fits
        /// back inside the original width. Example: rect 0,0,100,40, radius 12, Right, arrow drawn,
        /// top and bottom of group: body width becomes 88 and the arrow runs from (88,8) to
        /// (100,20) to (88,32).
        /// </summary>
        public static GraphicsPath GetRoundRectWithArrow(RectangleF rect, float radius, ArrowDirection arrowDirection, bool drawArrow, bool topOfGroup, bool bottomOfGroup)
        {
            var diameter = radius * 2F;

            // An item that is not first in its group reaches 7 units up into the item above, so
            // adjoining shapes overlap and show no gap.
            if (!topOfGroup)
            {
                rect.Y -= 7;
                rect.Height += 7;
            }

            // Likewise an item that is not last in its group reaches 7 units down into the item
            // below.
            if (!bottomOfGroup)
            {
                rect.Height += 7;
            }

            if (arrowDirection == ArrowDirection.Left)
            {
                rect.X += radius;
                rect.Width -= radius;
            }
            else if (arrowDirection == ArrowDirection.Right)
            {
                rect.Width -= radius;
            }


            var path = new GraphicsPath();

            //--- First corner ---
            if (!topOfGroup)
            {
                // A zero-length line in place of an arc leaves a square corner where the shape
                // meets its neighbour in the group.
                path.AddLine(rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y);
            }
            else
            {
                path.AddArc(rect.X + rect.Width - diameter, rect.Y, diameter, diameter, 270, 90);
            }

            // The right pointer sits between the top-right and bottom-right corners, centred
            // vertically on the body.
            if (drawArrow && arrowDirection == ArrowDirection.Right)
            {
                var arrowX = rect.X + rect.Width;
                var endX = arrowX + radius;
                var arrowY = rect.Y + rect.Height / 2;

                path.AddLine(arrowX, arrowY - radius, endX, arrowY);
                path.AddLine(endX, arrowY, arrowX, arrowY + radius);
            }

            //--- Second corner ---
            if (!bottomOfGroup)
            {
                path.AddLine(rect.X + rect.Width, rect.Bottom, rect.X + rect.Width, rect.Bottom);
            }
            else
            {
                path.AddArc(rect.X + rect.Width - diameter, rect.Y + rect.Height - diameter, diameter, diameter, 0, 90);
            }

            //--- Third corner ---
            if (!bottomOfGroup)
            {
                path.AddLine(rect.X, rect.Bottom, rect.X, rect.Bottom);
            }
            else
            {
                path.AddArc(rect.X, rect.Y + rect.Height - diameter, diameter, diameter, 90, 90);
            }

            // The left pointer runs bottom to top, keeping the path's clockwise order.
            if (drawArrow && arrowDirection == ArrowDirection.Left)
            {
                var arrowX = rect.X;
                var endX = arrowX - radius;
                var arrowY = rect.Y + rect.Height / 2;

                path.AddLine(arrowX, arrowY + radius, endX, arrowY);
                path.AddLine(endX, arrowY, arrowX, arrowY - radius);
            }

            //--- Fourth corner ---
            if (!topOfGroup)
            {
                path.AddLine(rect.X, rect.Y, rect.X, rect.Y);
            }
            else
            {
                path.AddArc(rect.X, rect.Y, diameter, diameter, 180, 90);
            }

            path.CloseFigure();

            return path;
        }

        public static GraphicsPath GetRoundRect(SizeF size, float radius)
        {
            return GetRoundRect(new RectangleF(0, 0, size.Width, size.Height), radius);
        }

        public static GraphicsPath GetRoundRect(this RectangleF rect, float radius)
        {
            var path = new GraphicsPath();
            // A zero radius gives a plain rectangle; otherwise the four quarter arcs run clockwise
            // from the top-right corner, the path joins them with straight edges, and CloseFigure
            // closes the last edge.
            if (radius == 0)
            {
                path.AddRectangle(rect);
            }
            else
            {
                var diameter = radius * 2F;

                path.AddArc(rect.X + rect.Width - diameter, rect.Y, diameter, diameter, 270, 90);
                path.AddArc(rect.X + rect.Width - diameter, rect.Y + rect.Height - diameter, diameter, diameter, 0, 90);
                path.AddArc(rect.X, rect.Y + rect.Height - diameter, diameter, diameter, 90, 90);
                path.AddArc(rect.X, rect.Y, diameter, diameter, 180, 90);

                path.CloseFigure();
            }

            return path;
        }

        public static RectangleF GetStringRectangle(this Graphics g, string text, Font font)
        {
            var stringFormat = new StringFormat();
            // One character range covering the whole text makes MeasureCharacterRanges return a
            // single region, whose bounds are the drawn text's box relative to the origin of a
            // 1000 by 1000 layout area.
            stringFormat.SetMeasurableCharacterRanges(new[] { new CharacterRange(0, text.Length) });

            var characterRanges =
                g.MeasureCharacterRanges(
                    text,
                    font,
                    new RectangleF(0, 0, 1000, 1000),
                    stringFormat);

            return characterRanges[0].GetBounds(g);
        }
    }
}
