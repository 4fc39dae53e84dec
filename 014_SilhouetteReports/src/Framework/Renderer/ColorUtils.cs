/*
 * Converts a System.Drawing colour to a sharpPDF colour, mapping Color.Empty to pdfColor.NoColor
 * and otherwise keeping only the red, green and blue channels.
 */
using sharpPDF;

namespace Silhouette.Reports.Framework.Renderer
{
    internal static class ColorUtils
    {
        public static pdfColor ToPdfColor(this System.Drawing.Color colour)
        {
            if (colour == System.Drawing.Color.Empty)
            {
                return pdfColor.NoColor;
            }

            return new pdfColor(colour.R, colour.G, colour.B);
        }
    }
}
