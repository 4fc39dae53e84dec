/*
 * Computes a normalised-green map for a rectangle of a PixelArray. ExtractChannels splits the
 * rectangle into red, green and blue matrices, t is built from the per-pixel sum of squared
 * channel values, and each output element is green divided by t.
 */
namespace Silhouette.Processing.BoundaryDetection
{

    using DotNetMatrix;
    using System;

    /// <summary>
    /// Colour space conversion methods
    /// </summary>
    public static class ColourSpaceConversion
    {
        /// <summary>
        /// Convert an RBG image to normalised gree
        /// </summary>
        /// <param name="image">image to convert</param>
        /// <param name="extent">region of interest</param>
        /// <returns>normalised green</returns>
        public static GeneralMatrix RGB2NormalisedGreen(Galtetec.ImageProcessing.PixelArray image, RectI extent = null)
        {
            // A null extent means the whole image, so the result then has image.Height rows and
            // image.Width columns.
            if (extent == null)
            {
                extent = new RectI(0,0, image.Width, image.Height);
            }

            image.ExtractChannels(extent, out GeneralMatrix r, out GeneralMatrix g, out GeneralMatrix b);
            var t = (r.ArrayMultiply(r) + g.ArrayMultiply(g) + b.ArrayMultiply(b))^0.5;
            GeneralMatrix n = new GeneralMatrix(g.RowDimension, g.ColumnDimension,0);
            for (int i = 0; i < g.RowDimension; i++)
            {
                for (int j = 0; j < g.ColumnDimension; j++)
                {
                    // Pixels where t is zero keep the 0 the output was created with, so there is
                    // no division by zero.
                    if (t.GetElement(i,j)!=0) 
                    {
                        n.SetElement(i, j, g.GetElement(i, j) / t.GetElement(i, j));
                    }
                }
            }
            return n;
        }
    }
}
