using System;
using System.Collections.Generic;
using System.Linq;
using DotNetMatrix;
using Galtetec.Geometry;

namespace Galtetec.ImageProcessing
{
    /// <summary>
    /// Finds blobs: 8-connected groups of pixels above a threshold.
    /// </summary>
    public static class Blobs
    {
        public struct Blob
        {
            /// <summary>Centre column and row (pixels, or image fractions for the PixelArray searches).</summary>
            public double u;
            public double v;

            /// <summary>Width and height of the bounding box, in pixels.</summary>
            public int width;
            public int height;

            /// <summary>Pixel count.</summary>
            public int area;

            public BoundingBox BoundingBox;

            /// <summary>Label image of the search; this blob's pixels hold BlobMaskIndex.</summary>
            public GeneralMatrix BlobMask;
            public int BlobMaskIndex;
        }

        /// <summary>All blobs of the non-zero pixels.</summary>
        public static List<Blob> FindAllBlobs(GeneralMatrix image)
        {
            return Label(image, null, 0.0, null);
        }

        /// <summary>
        /// Blobs of pixels above threshold (inside mask when given) whose bounding box sides lie
        /// within minDiameter..maxDiameter and whose side ratio is at most maxSkew; at most
        /// maxBlobs of them, largest first.
        /// </summary>
        public static List<Blob> FindAllBlobs(GeneralMatrix image, bool[,] mask, double minDiameter, double maxDiameter, double maxSkew, int maxBlobs, double threshold)
        {
            return Label(image, mask, threshold, null)
                .Where(b => SizeAndSkewFit(b, minDiameter, maxDiameter, maxSkew))
                .OrderByDescending(b => b.area)
                .Take(maxBlobs)
                .ToList();
        }

        /// <summary>
        /// The largest blob above threshold inside the box (and mask), when its size, side ratio
        /// and compactness (pixel count over bounding box area) are acceptable; otherwise null.
        /// </summary>
        public static Blob? FindAndAssessBiggestBlob(GeneralMatrix image, bool[,] mask, double threshold, Tuple<int, int> diameterLimits,
            double maxSkew, Tuple<double, double> compactnessLimits, BoundingBox boundingBox)
        {
            var blobs = Label(image, mask, threshold, boundingBox);
            if (blobs.Count == 0)
                return null;
            var biggest = blobs.OrderByDescending(b => b.area).First();
            if (!SizeAndSkewFit(biggest, diameterLimits.Item1, diameterLimits.Item2, maxSkew))
                return null;
            double compactness = biggest.area / (double)(biggest.width * biggest.height);
            if (compactness < compactnessLimits.Item1 || compactness > compactnessLimits.Item2)
                return null;
            return biggest;
        }

        /// <summary>
        /// The dots of a calibration target: blobs of the image's intensity, sized minSize..maxSize
        /// pixels with side ratio at most maxSkew, expected count of them. A threshold of -1 is
        /// chosen (Otsu on the intensity, scaled by thresholdFactor) and handed back. u and v are
        /// fractions of the image width and height.
        /// </summary>
        public static List<Blob> FindAllBlobsV2CalibrationTarget(PixelArray image, bool[,] mask, double minSize, double maxSize, double maxSkew,
            int expectedCount, ref int threshold, double thresholdFactor, out PixelArray thresholdedImage)
        {
            var intensity = Intensity(image);
            if (threshold < 0)
                threshold = (int)(OtsuThreshold(intensity) * thresholdFactor);
            var blobs = Label(intensity, mask, threshold, null)
                .Where(b => SizeAndSkewFit(b, minSize, maxSize, maxSkew))
                .OrderByDescending(b => b.area)
                .Take(expectedCount)
                .Select(b => Normalise(b, image.Width, image.Height))
                .ToList();

            thresholdedImage = new PixelArray(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    thresholdedImage[y, x] = intensity.GetElement(y, x) > threshold ? pixel.White : pixel.Black;
            return blobs;
        }

        /// <summary>
        /// The dots of the check target: like the calibration search, the numBlobs blobs nearest to
        /// centre (image fractions) within rangeFraction of the image, sized minSize..maxSize pixels.
        /// </summary>
        public static List<Blob> FindAllBlobsSStarCalCheckTarget(PixelArray image, bool[,] mask, double minSize, double maxSize, double maxSkew,
            int numBlobs, bool writeMaskRegions, int recordToCapture, double rangeFraction, vector centre)
        {
            var intensity = Intensity(image);
            double threshold = OtsuThreshold(intensity);
            return Label(intensity, mask, threshold, null)
                .Where(b => SizeAndSkewFit(b, minSize, maxSize, maxSkew))
                .Select(b => Normalise(b, image.Width, image.Height))
                .Where(b => Math.Abs(b.u - centre.x) <= rangeFraction && Math.Abs(b.v - centre.y) <= rangeFraction)
                .OrderBy(b => (b.u - centre.x) * (b.u - centre.x) + (b.v - centre.y) * (b.v - centre.y))
                .Take(numBlobs)
                .ToList();
        }

        /// <summary>Orders blobs by the angle of their centre around the blobs' mean centre.</summary>
        public static List<Blob> AngleSortBlobs(List<Blob> blobs)
        {
            if (blobs.Count == 0)
                return blobs;
            double mu = blobs.Average(b => b.u);
            double mv = blobs.Average(b => b.v);
            return blobs.OrderBy(b => Math.Atan2(b.v - mv, b.u - mu)).ToList();
        }

        private static bool SizeAndSkewFit(Blob b, double minSize, double maxSize, double maxSkew)
        {
            double big = Math.Max(b.width, b.height);
            double small = Math.Min(b.width, b.height);
            return small >= minSize && big <= maxSize && big / small <= maxSkew;
        }

        private static Blob Normalise(Blob b, int width, int height)
        {
            b.u = (b.u + 0.5) / width;
            b.v = (b.v + 0.5) / height;
            return b;
        }

        private static GeneralMatrix Intensity(PixelArray image)
        {
            var m = new GeneralMatrix(image.Height, image.Width);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    m.SetElement(y, x, image[y, x].i);
            return m;
        }

        private static double OtsuThreshold(GeneralMatrix image)
        {
            var histogram = new double[256];
            int count = image.RowDimension * image.ColumnDimension;
            for (int i = 0; i < image.RowDimension; i++)
                for (int j = 0; j < image.ColumnDimension; j++)
                    histogram[(int)Math.Max(0, Math.Min(255, image.GetElement(i, j)))]++;
            double sum = 0;
            for (int t = 0; t < 256; t++)
                sum += t * histogram[t];
            double sumB = 0, wB = 0, best = -1;
            int threshold = 0;
            for (int t = 0; t < 256; t++)
            {
                wB += histogram[t];
                if (wB == 0)
                    continue;
                double wF = count - wB;
                if (wF == 0)
                    break;
                sumB += t * histogram[t];
                double mB = sumB / wB;
                double mF = (sum - sumB) / wF;
                double between = wB * wF * (mB - mF) * (mB - mF);
                if (between > best)
                {
                    best = between;
                    threshold = t;
                }
            }
            return threshold;
        }

        /// <summary>8-connected labelling of the pixels above threshold (inside mask and box when given).</summary>
        private static List<Blob> Label(GeneralMatrix image, bool[,] mask, double threshold, BoundingBox box)
        {
            int rows = image.RowDimension, cols = image.ColumnDimension;
            int m0 = box == null ? 0 : Math.Max(0, box.MinM), m1 = box == null ? rows - 1 : Math.Min(rows - 1, box.MaxM);
            int n0 = box == null ? 0 : Math.Max(0, box.MinN), n1 = box == null ? cols - 1 : Math.Min(cols - 1, box.MaxN);
            var labels = new GeneralMatrix(rows, cols);
            var blobs = new List<Blob>();
            var stack = new Stack<int>();
            int label = 0;
            for (int m = m0; m <= m1; m++)
            {
                for (int n = n0; n <= n1; n++)
                {
                    if (labels.GetElement(m, n) != 0 || !Inside(image, mask, threshold, m, n))
                        continue;
                    label++;
                    int area = 0, minM = m, maxM = m, minN = n, maxN = n;
                    double su = 0, sv = 0;
                    labels.SetElement(m, n, label);
                    stack.Push(m * cols + n);
                    while (stack.Count > 0)
                    {
                        int p = stack.Pop();
                        int pm = p / cols, pn = p % cols;
                        area++;
                        su += pn;
                        sv += pm;
                        minM = Math.Min(minM, pm); maxM = Math.Max(maxM, pm);
                        minN = Math.Min(minN, pn); maxN = Math.Max(maxN, pn);
                        for (int dm = -1; dm <= 1; dm++)
                        {
                            for (int dn = -1; dn <= 1; dn++)
                            {
                                int qm = pm + dm, qn = pn + dn;
                                if (qm < m0 || qm > m1 || qn < n0 || qn > n1 || labels.GetElement(qm, qn) != 0 || !Inside(image, mask, threshold, qm, qn))
                                    continue;
                                labels.SetElement(qm, qn, label);
                                stack.Push(qm * cols + qn);
                            }
                        }
                    }
                    blobs.Add(new Blob
                    {
                        u = su / area,
                        v = sv / area,
                        width = maxN - minN + 1,
                        height = maxM - minM + 1,
                        area = area,
                        BoundingBox = new BoundingBox(minM, maxM, minN, maxN),
                        BlobMask = labels,
                        BlobMaskIndex = label
                    });
                }
            }
            return blobs;
        }

        private static bool Inside(GeneralMatrix image, bool[,] mask, double threshold, int m, int n)
        {
            return image.GetElement(m, n) > threshold && (mask == null || mask[m, n]);
        }
    }
}
