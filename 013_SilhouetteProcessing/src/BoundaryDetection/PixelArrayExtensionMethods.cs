/*
 * Copies the red, green and blue values of each pixel in a rectangle into three matrices of
 * extent.Height rows by extent.Width columns, ready for per-channel matrix arithmetic.
 */
namespace Silhouette.Processing.BoundaryDetection
{
    using DotNetMatrix;

    /// <summary>
    /// Extension methods for PixelArray types
    /// </summary>
    public static class PixelArrayExtensionMethods
    {

        public static void ExtractChannels(this Galtetec.ImageProcessing.PixelArray image, RectI extent, out GeneralMatrix r, out GeneralMatrix g, out GeneralMatrix b)
        {
            r = new GeneralMatrix(extent.Height, extent.Width);
            g = new GeneralMatrix(extent.Height, extent.Width);
            b = new GeneralMatrix(extent.Height, extent.Width);
            for (int i = 0; i < r.RowDimension;  i++)
            {
                for (int j = 0; j < r.ColumnDimension; j++)
                {
                    // Element (i, j) reads image[i + Top, j + Left], so (0, 0) is the extent's
                    // top-left pixel; with Top 10 and Left 5, element (2, 3) comes from image[12,
                    // 8].
                    var pix = image[i + extent.Top, j + extent.Left];
                    b.SetElement(i, j, pix.b);
                    g.SetElement(i, j, pix.g);
                    r.SetElement(i, j, pix.r);
                }
            }
        }
    }
}
