/*
 * Applies pixel-wise filters to GeneralMatrix images indexed (row, column): gradient edge
 * strength, masked median filtering, global or per-sector normalised thresholding, masking and
 * extraction, listing of locations and detection of region outlines. It also smooths point
 * sequences through Filter1D. Where a method takes an optional mask, entries above zero mark the
 * pixels to process, and a null mask becomes an all-ones matrix. The thresholds return 0/1
 * matrices that suit EdgeOfEdge, ExtractLocations, or use as a mask in later calls.
 */
namespace Silhouette.Processing.Filter
{
    using DotNetMatrix;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static partial class Filter2D
    {     
        /// <summary>
        /// Sobel-style edge strength with taps dist pixels from the centre. dx is the 1-2-1
        /// weighted left column minus the right column, dy is the top row minus the bottom row, and
        /// the result is |dx| + |dy|. For a step from 0 on the left to 1 on the right, dx = -4 and
        /// dy = 0, giving 4.
        /// </summary>
        public static GeneralMatrix Sobel(GeneralMatrix im, int dist = 1)
        {
            GeneralMatrix edges = new GeneralMatrix(im.RowDimension, im.ColumnDimension, 0);

            // The loops start and stop dist away from each edge so every tap stays inside the
            // matrix; the border band of width dist keeps its initial 0.
            for (int i = dist; i < im.RowDimension - 0 - dist; i++)
            {
                for (int j = dist; j < im.ColumnDimension - 0 - dist; j++)
                {
                    double dx = im.GetElement(i - dist, j - dist) + 2 * im.GetElement(i, j - dist) + im.GetElement(i + dist, j - dist) -
                                           im.GetElement(i - dist, j + dist) - 2 * im.GetElement(i, j + dist) - im.GetElement(i + dist, j + dist);
                    double dy = im.GetElement(i - dist, j - dist) + 2 * im.GetElement(i - dist, j) + im.GetElement(i - dist, j + dist) -
                    im.GetElement(i + dist, j - dist) - 2 * im.GetElement(i + dist, j) - im.GetElement(i + dist, j + dist);
                    edges.SetElement(i, j, Math.Abs(dx) + Math.Abs(dy));
                }
            }

            return edges;
        }

        /// <summary>
        /// Samples the same taps as Sobel but with 3-10-3 weights, and combines the gradients as
        /// the Euclidean magnitude. The same 0-to-1 step gives dx = -16 and dy = 0, so the
        /// magnitude is 16.
        /// </summary>
        public static GeneralMatrix Scharr(GeneralMatrix im, int dist = 1)
        {
            GeneralMatrix edges = new GeneralMatrix(im.RowDimension, im.ColumnDimension, 0);

            for (int i = dist; i < im.RowDimension - 0 - dist; i++)
            {
                for (int j = dist; j < im.ColumnDimension - 0 - dist; j++)
                {
                    double dx = 3 * im.GetElement(i - dist, j - dist) + 10 * im.GetElement(i, j - dist) + 3 * im.GetElement(i + dist, j - dist) -
                                           3 * im.GetElement(i - dist, j + dist) - 10 * im.GetElement(i, j + dist) - 3 * im.GetElement(i + dist, j + dist);
                    double dy = 3 * im.GetElement(i - dist, j - dist) + 10 * im.GetElement(i - dist, j) + 3 * im.GetElement(i - dist, j + dist) -
                    3 * im.GetElement(i + dist, j - dist) - 10 * im.GetElement(i + dist, j) - 3 * im.GetElement(i + dist, j + dist);
                    edges.SetElement(i, j, Math.Sqrt(dx * dx + dy * dy));
                }
            }

            return edges;
        }

        /// <summary>
        /// Median filter applied only where the mask is above zero; other pixels stay 0. Windows
        /// are clipped at the matrix edges rather than padded. With filterSize 3, a corner pixel
        /// has only 4 in-range values, so Filter1D.Median averages the two middle ones.
        /// </summary>
        public static GeneralMatrix Median(GeneralMatrix inputMatrix, GeneralMatrix mask = null, int filterSize = 3)
        {
            GeneralMatrix filtered = new GeneralMatrix(inputMatrix.RowDimension, inputMatrix.ColumnDimension, 0);
            if (mask == null)
            {
                mask = new GeneralMatrix(inputMatrix.RowDimension, inputMatrix.ColumnDimension, 1);
            }

            // An even filterSize still gives a window of 2*(filterSize/2)+1 taps. For 4 that is
            // 5x5 = 25 taps, so the windowValues array is sized from that window.
            int maskDist = filterSize / 2;
            double[] windowValues = new double[(2 * maskDist + 1) * (2 * maskDist + 1)];

            for (int i = 0; i < inputMatrix.RowDimension; i++)
            {
                for (int j = 0; j < inputMatrix.ColumnDimension; j++)
                {
                    if (mask.GetElement(i, j) > 0)
                    {
                        int count = 0;
                        for (int ii = i - maskDist; ii <= i + maskDist; ii++)
                        {
                            for (int jj = j - maskDist; jj <= j + maskDist; jj++)
                            {
                                // count records how many in-range values were written. Entries of
                                // windowValues past count can still hold values from an earlier
                                // pixel, which is why only the first count values go to the
                                // median.
                                if (ii >= 0 & ii < inputMatrix.RowDimension & jj >= 0 & jj < inputMatrix.ColumnDimension)
                                {
                                    windowValues[count++] = inputMatrix.GetElement(ii, jj);
                                }
                            }
                        }
                        // only consider the appropriate elements
                        filtered.SetElement(i, j, Filter1D.Median(windowValues.Take(count).ToArray()));
                    }
                }
            }


            return filtered;
        }

        /// <summary>
        /// Converts integer points to vectors and passes them to the vector overload. Smoothing is
        /// circular by default, which treats the sequence as a closed outline.
        /// </summary>
        public static System.Collections.Generic.List<Galtetec.Geometry.vector> Smooth(System.Collections.Generic.List<PointI> locs, int filterSize, int filterOrder, bool circular = true)
        {
            System.Collections.Generic.List<Galtetec.Geometry.vector> vectorLocs = new List<Galtetec.Geometry.vector>();

            foreach (var v in locs)
            {
                vectorLocs.Add(new Galtetec.Geometry.vector(v.X, v.Y));
            }

            return Filter2D.Smooth(vectorLocs, filterSize, filterOrder, circular);
        }

        /// <summary>
        /// Smooths the x and y sequences independently with the same 1D filter, then pairs them
        /// back into points. The result has as many points as the input. Filter1D.Smooth throws
        /// ArgumentException for an unsupported size/order pair.
        /// </summary>
        public static System.Collections.Generic.List<Galtetec.Geometry.vector> Smooth(System.Collections.Generic.List<Galtetec.Geometry.vector> locs, int filterSize, int filterOrder, bool circular)
        {
            double[] x = Filter1D.Smooth(locs.Select(o => o.x).ToArray(), filterSize, filterOrder, circular);
            double[] y = Filter1D.Smooth(locs.Select(o => o.y).ToArray(), filterSize, filterOrder, circular);

            System.Collections.Generic.List<Galtetec.Geometry.vector> locsSmooth = new List<Galtetec.Geometry.vector>(x.Length);
            for (int i = 0; i < x.Length; i++)
            {
                locsSmooth.Add(new Galtetec.Geometry.vector(x[i], y[i]));
            }

            return locsSmooth;
        }

        /// <summary>
        /// Sets a masked pixel to 1 when its value divided by the largest masked value exceeds
        /// threshold, and to 0 otherwise. With a maximum of 200 and threshold 0.5, a value of 120
        /// gives 0.6 and becomes 1, while 100 gives exactly 0.5 and becomes 0.
        /// </summary>
        public static GeneralMatrix GlobalNormalisedThreshold(GeneralMatrix inputMatrix, double threshold, GeneralMatrix mask = null)
        {
            GeneralMatrix binary = new GeneralMatrix(inputMatrix.RowDimension, inputMatrix.ColumnDimension, 0);

            // Apply no mask if null
            if (mask == null)
            {
                mask = new GeneralMatrix(inputMatrix.RowDimension, inputMatrix.ColumnDimension, 1);
            }

            // Get global maximum value
            double maximum = 0;
            // maximum starts at 0. If no masked value is positive it stays 0, so each division
            // below gives NaN or negative infinity; both compare false and yield 0.
            for (int i = 0; i < inputMatrix.RowDimension; i++)
            {
                for (int j = 0; j < inputMatrix.ColumnDimension; j++)
                {
                    if (mask.GetElement(i, j) > 0)
                    {
                        maximum = Math.Max(maximum, inputMatrix.GetElement(i, j));
                    }
                }
            }

            // Create threshold mask
            for (int i = 0; i < inputMatrix.RowDimension; i++)
            {
                for (int j = 0; j < inputMatrix.ColumnDimension; j++)
                {
                    if (mask.GetElement(i, j) > 0)
                    {
                        double val = inputMatrix.GetElement(i, j) / maximum > threshold ? 1 : 0;
                        binary.SetElement(i, j, val);
                    }
                }
            }

            return binary;
        }

        /// <summary>
        /// Works like the global threshold, except that each masked pixel is divided by the maximum
        /// of its own angular sector around the masked image's centroid. This normalises faint and
        /// strong parts of an outline separately. The full circle is cut into 16 sectors of pi/8
        /// each.
        /// </summary>
        public static GeneralMatrix RadialNormalisedThreshold(GeneralMatrix inputMatrix, double threshold, GeneralMatrix mask = null)
        {
            double bin_width = Math.PI / 8;

            GeneralMatrix binary = new GeneralMatrix(inputMatrix.RowDimension, inputMatrix.ColumnDimension, 0);

            // Apply no mask if null
            if (mask == null)
            {
                mask = new GeneralMatrix(inputMatrix.RowDimension, inputMatrix.ColumnDimension, 1);
            }

            // Mask input
            GeneralMatrix maskedIm = inputMatrix.ArrayMultiply(mask);

            // Compute centroid
            double area = maskedIm.Moment(0, 0);
            // The centroid comes from moments of the masked image. cx is used with the column
            // index j, and cy with the row index i, in the angle calculation below.
            double cx = maskedIm.Moment(0, 1) / area;
            double cy = maskedIm.Moment(1, 0) / area;

            // compute central angle for each pixel
            GeneralMatrix angles = new GeneralMatrix(inputMatrix.RowDimension, inputMatrix.ColumnDimension);
            for (int i = 0; i < angles.RowDimension; i++)
            {
                for (int j = 0; j < angles.ColumnDimension; j++)
                {
                    // Angles run anticlockwise from the rightward direction. Rows grow downwards,
                    // hence cy - i, and negative angles are shifted into [0, 2pi). A pixel
                    // directly above the centroid gets pi/2, which is sector floor(0.5pi / (pi/8))
                    // = 4.
                    double a = Math.Atan2(cy - i, j - cx);
                    if (a < 0) { a += 2 * Math.PI; }
                    angles.SetElement(i, j, Math.Floor(a / bin_width));
                }
            }

            // Loop through angle segments and find maximum
            // Tests show that 0.3 min and clamping seems to work nicely.
            double[] maximumArray = new double[16];
            // For each sector, angles.Mask(i) restricts the masked image to that sector before its
            // maximum is taken.
            for (int i = 0; i < 16; i++)
            {
                GeneralMatrix sectorImage = maskedIm.ArrayMultiply(angles.Mask(i));
                // Starting at 0.3 keeps the divisor positive for empty sectors. A sector peaking
                // at 0.2 is still divided by 0.3, so a value of 0.15 becomes 0.5.
                maximumArray[i] = 0.3;
                for (int ii = 0; ii < sectorImage.RowDimension; ii++)
                {
                    for (int jj = 0; jj < sectorImage.ColumnDimension; jj++)
                    {
                        maximumArray[i] = Math.Max(maximumArray[i], sectorImage.GetElement(ii, jj));
                    }
                }
            }

            // Create threshold mask
            for (int i = 0; i < inputMatrix.RowDimension; i++)
            {
                for (int j = 0; j < inputMatrix.ColumnDimension; j++)
                {
                    if (mask.GetElement(i, j) > 0)
                    {
                        // The stored sector values come from Math.Floor of an angle in [0, 2pi),
                        // so they are whole numbers from 0 to 15, matching the 16 entries of
                        // maximumArray.
                        int angleIndex = Convert.ToInt32(angles.GetElement(i, j));
                        double val = inputMatrix.GetElement(i, j) / maximumArray[angleIndex] > threshold ? 1 : 0;
                        binary.SetElement(i, j, val);
                    }
                }
            }

            return binary;
        }

        /// <summary>
        /// Returns a copy of the input in which each pixel whose mask entry is zero or below is
        /// replaced by outsideMaskValue; pixels with a positive mask keep their values.
        /// </summary>
        public static GeneralMatrix ApplyMask(GeneralMatrix inputMatrix, GeneralMatrix mask, double outsideMaskValue)
        {
            GeneralMatrix filtered = (GeneralMatrix)inputMatrix.Clone();

            for (int i = 0; i < inputMatrix.RowDimension; i++)
            {
                for (int j = 0; j < inputMatrix.ColumnDimension; j++)
                {
                    if (mask.GetElement(i, j) <= 0)
                    {
                        filtered.SetElement(i, j, outsideMaskValue);
                    }
                }
            }

            return filtered;
        }

        /// <summary>
        /// Flattens the pixels under a positive mask into a single-row matrix in row-major order.
        /// Entry k is the k-th masked pixel met when scanning rows top to bottom and columns left
        /// to right.
        /// </summary>
        public static GeneralMatrix ApplyMaskAndExtract(GeneralMatrix inputMatrix, GeneralMatrix mask)
        {
            // The row width, (mask > 0).Sum(), is meant to equal the number of mask entries that
            // pass the > 0 test in the loop, so count fills the row exactly.
            GeneralMatrix filtered = new GeneralMatrix(1, (int)(mask > 0).Sum());

            int count = 0;
            for (int i = 0; i < inputMatrix.RowDimension; i++)
            {
                for (int j = 0; j < inputMatrix.ColumnDimension; j++)
                {
                    if (mask.GetElement(i, j) > 0)
                    {
                        filtered.SetElement(0, count++, inputMatrix.GetElement(i, j));
                    }
                }
            }

            return filtered;
        }

        /// <summary>
        /// Extract the locations of elements equal to a value, as [column, row] pairs
        /// </summary>
        /// <param name="val">value to extract</param>
        public static System.Collections.Generic.List<double[]> ExtractLocations(GeneralMatrix inputMatrix, double val)
        {
            // Matching uses exact double equality, which suits binary or label matrices such as
            // the 0/1 threshold outputs. Locations are added in row-major order.
            System.Collections.Generic.List<double[]> locs = new List<double[]>();

            for (int i = 0; i < inputMatrix.RowDimension; i++)
            {
                for (int j = 0; j < inputMatrix.ColumnDimension; j++)
                {
                    if (inputMatrix.GetElement(i, j) == val)
                    {
                        locs.Add(new double[] { j, i });
                    }
                }
            }

            return locs;
        }

        /// <summary>
        /// Keeps only the positive pixels that have a zero among their eight neighbours, copying
        /// their original values; every other output entry stays 0. On a 0/1 threshold result this
        /// leaves the outline pixels of each region and drops the interior.
        /// </summary>
        public static GeneralMatrix EdgeOfEdge(GeneralMatrix inputMatrix)
        {
            GeneralMatrix filtered = new GeneralMatrix(inputMatrix.RowDimension, inputMatrix.ColumnDimension);

            for (int i = 0; i < inputMatrix.RowDimension; i++)
            {
                for (int j = 0; j < inputMatrix.ColumnDimension; j++)
                {
                    double d = inputMatrix.GetElement(i, j);
                    if (d > 0)
                    {
                        bool hasZeroNeighbour = false;

                        for (int k = -1; k <= 1; k++)
                        {
                            for (int l = -1; l <= 1; l++)
                            {
                                // A neighbour is tested only when its row and column are both at
                                // least 1 and inside the matrix, so neighbours in row 0 or column
                                // 0 never count as zero. The centre pixel is itself positive and
                                // never triggers the flag.
                                if (i + k > 0 && i + k < inputMatrix.RowDimension && j + l > 0 && j + l < inputMatrix.ColumnDimension )
                                {
                                    if (inputMatrix.GetElement(i + k, j + l) == 0)
                                    {
                                        hasZeroNeighbour = true;
                                    }
                                }

                            }
                        }

                        if (hasZeroNeighbour)
                        {
                            filtered.SetElement(i, j, d);
                        }
                    }

                }
            }

            return filtered;
        }
    }
}
