/*
 * Locates a laser stripe in camera images and returns its centre as 2-D points, at most one per
 * image row or column. The PixelArray overloads reduce colour images to a red-enhanced byte image
 * and can subtract a reference first. They pass it to the ByteArray overloads, which take the
 * brightest pixel per line and refine it with an intensity-weighted centroid. The frame overloads
 * map positions through decimation, interpolation and region-of-interest offsets. Detect uses
 * triangular-weighted sums with parabolic refinement, and Filter splits a profile into runs at
 * large horizontal jumps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galtetec.Geometry;
using Silhouette.Processing;
namespace Galtetec.ImageProcessing
{
    public class Profile
    {
        /// <summary>
        /// This is the multiplier on the image mean used when no threshold is given; e.g. mean 2.4
        /// gives 12.
        /// </summary>
        public static int RelativeDetectionThreshold = 5;
        /// <summary>
        /// This is the floor on that automatic threshold; in the example above, 12 is raised to 16.
        /// </summary>
        public static int AbsoluteDetectionThreshold = 16;

        public static List<vector> DetectOnRows(PixelArray Image, double LaserWidth)
        {
            return DetectOnRows(Image, null, LaserWidth);
        }
        public static List<vector> DetectOnRows(PixelArray Image, PixelArray Reference, double LaserWidth)
        {
            ByteArray small = new ByteArray(Image.Width, Image.Height);
            Image.RedEnhanced(ref small);
            // A reference of a different size is ignored without error, and detection runs on the
            // unsubtracted image.
            if (Reference != null && Reference.Width == Image.Width && Reference.Height == Image.Height)
            {
                ByteArray smallref = new ByteArray(Image.Width, Image.Height);
                Reference.RedEnhanced(ref smallref);
                small.Sub(smallref);
                smallref.Dispose();
            }
            List<vector> raw = DetectOnRows(small, LaserWidth);
            small.Dispose();
            return raw;
        }
        public static List<vector> DetectOnRows(ByteArray Image, double LaserWidth)
        {
            List<vector>  raw = DetectOnRows(Image, LaserWidth, -1);
            return raw;
        }

        public unsafe static List<vector> DetectOnRows(ByteArray Image, double LaserWidth, int Threshold)
        {
            int H = Image.Height;
            int W = Image.Width;
            List<vector> al = new List<vector>(H);
            // A negative threshold requests the automatic one: the mean times the relative factor,
            // but never below the absolute floor.
            if (Threshold < 0)
            {
                double mean = Image.Mean;
                Threshold = (int)(mean * RelativeDetectionThreshold);
                Threshold = Math.Max(Threshold, AbsoluteDetectionThreshold);
            }

            // LaserWidth is a fraction of image width; e.g. 0.005 × 640 = 3.2 truncates to 3,
            // never below 1.
            int HALF_WINDOW = (int)Math.Max(1.0, LaserWidth * W);

            for (int j = 0; j < H; j++)
            {
                int imax = -1, vmax = 0;
                byte* b1 = Image[j];
                // The search stops HALF_WINDOW short of each edge, so imax±HALF_WINDOW stays
                // inside the row. The strict > keeps the leftmost of equal maxima, and an all-zero
                // row leaves imax at −1.
                for (int i = HALF_WINDOW; i < W - HALF_WINDOW; i++)
                {
                    if (b1[i] > vmax)
                    {
                        imax = i;
                        vmax = b1[imax];
                    }
                }
                if (vmax >= Threshold && imax != -1)
                {
                    // This is an intensity-weighted centroid over 2·HALF_WINDOW+1 pixels; e.g.
                    // values 0, 100, 100 at columns 9, 10, 11 give si=2100, sv=200, centroid 10.5.
                    double si = b1[imax] * imax, sv = b1[imax];
                    for (int i = HALF_WINDOW; i >= 1; i--)
                    {
                        si += b1[imax - i] * (imax - i); sv += b1[imax - i];
                        si += b1[imax + i] * (imax + i); sv += b1[imax + i];
                    }
                    if (sv > 0)
                    {
                        // Adding 0.5 moves from the pixel's left edge to its centre before
                        // dividing, so outputs are fractions of width and height between 0 and 1.
                        double p = (si / sv + 0.5) / W;
                        double t = (j + 0.5) / H;
                        al.Add(new vector(p, t));
                    }
                }
            }
            return al;
        }

        public unsafe static List<vector> DetectOnRows(Silhouette.Processing.ScanDataRecord.Frame frame, double LaserWidth, int Threshold, int calibrationTargetVersion)
        {
            ByteArray Image = new ByteArray(frame.Image.Width, frame.Image.Height);
            frame.Image.RedEnhanced(ref Image);
            List<vector> al = new List<vector>(Image.Height);
            // This is the size of one image pixel as a fraction of the sensor; e.g. decimation 2,
            // interpolation 1 and sensor width 1280 give 2/1280 ≈ 0.00156.
            double upp = (double)frame.DecimationFactor / (double)frame.InterpolationFactor / frame.SensorWidth;
            double vpp = (double)frame.DecimationFactor / (double)frame.InterpolationFactor / frame.SensorHeight;
            if (Threshold < 0)
            {
                double mean = Image.Mean;
                Threshold = (int)(mean * RelativeDetectionThreshold);
                Threshold = Math.Max(Threshold, AbsoluteDetectionThreshold);
            }

            // The window is converted from a sensor-width fraction to image pixels; with the
            // numbers above and LaserWidth 0.005, 0.005·1280·1/2 = 3.2 gives 3.
            int HALF_WINDOW = (int)Math.Max(1.0, LaserWidth * frame.SensorWidth * frame.InterpolationFactor / frame.DecimationFactor);

            for (int j = 0; j < Image.Height; j++)
            {
                int imax = -1, vmax = 0;
                byte* b1 = Image[j];
                for (int i = HALF_WINDOW; i < Image.Width - HALF_WINDOW; i++)
                {
                    if (b1[i] > vmax)
                    {
                        imax = i;
                        vmax = b1[imax];
                    }
                }
                if (vmax >= Threshold && imax != -1)
                {
                    double si = b1[imax] * imax, sv = b1[imax];
                    for (int i = HALF_WINDOW; i >= 1; i--)
                    {
                        si += b1[imax - i] * (imax - i); sv += b1[imax - i];
                        si += b1[imax + i] * (imax + i); sv += b1[imax + i];
                    }
                    if (sv > 0)
                    {
                        // Unlike the ByteArray overload, no half-pixel shift is added: position is
                        // the ROI offset plus the centroid times the pixel size.
                        double p = frame.RoiUlhHorizontalOffset + si / sv * upp;
                        double t = frame.RoiUlhVerticalOffset + j * vpp;
                        al.Add(new vector(p, t));
                    }
                }
            }
            Image.Dispose();

            // Only target version 1 gets a fixed shift, chosen by decimation. E.g. decimation 1
            // adds +0.25 sensor pixel in x and −0.25 in y. Other factors, or decimation that is
            // not binning, leave the shift at zero.
            if (calibrationTargetVersion == 1)
            {
                // Multi stripe target decimation must be taken into account
                vector offset = new vector(0, 0);
                if (frame.DecimationFactor == 1)
                {
                    offset = new vector(0.25 / frame.SensorWidth, -0.25 / frame.SensorHeight);
                }
                else if (frame.DecimationFactor == 2 && frame.DecimationType == Silhouette.Processing.ScanDataRecord.DecimationType.Binning)
                {
                    offset = new vector(1.0 / frame.SensorWidth, 1.0 / frame.SensorHeight);
                }
                else if (frame.DecimationFactor == 4 && frame.DecimationType == Silhouette.Processing.ScanDataRecord.DecimationType.Binning)
                {
                    offset = new vector(2.5 / frame.SensorWidth, 2.5 / frame.SensorHeight);
                }

                for (int i = 0; i < al.Count; i++)
                {
                    al[i] += offset;
                }
            }

            return al;
        }

        public static List<vector> DetectOnCols(PixelArray Image, double LaserWidth)
        {
            return DetectOnCols(Image, null, LaserWidth);
        }

        public static List<vector> DetectOnCols(PixelArray Image, PixelArray Reference, double LaserWidth)
        {
            ByteArray small = new ByteArray(Image.Width, Image.Height);
            Image.RedEnhanced(ref small);
            if (Reference != null && Reference.Width == Image.Width && Reference.Height == Image.Height)
            {
                ByteArray smallref = new ByteArray(Image.Width, Image.Height);
                Reference.RedEnhanced(ref smallref);
                small.Sub(smallref);
                smallref.Dispose();
            }
            List<vector> raw = DetectOnCols(small, LaserWidth);
            small.Dispose();
            return raw;
        }
        public static List<vector> DetectOnCols(ByteArray Image, double LaserWidth)
        {
            List<vector> raw = DetectOnCols(Image, LaserWidth, -1);
            return raw;
        }
        public unsafe static List<vector> DetectOnCols(ByteArray Image, double LaserWidth, int Threshold)
        {
            int H = Image.Height;
            int W = Image.Width;
            List<vector> al = new List<vector>(W);
            if (Threshold < 0)
            {
                double mean = Image.Mean;
                Threshold = (int)(mean * Profile.RelativeDetectionThreshold);
                Threshold = Math.Max(Threshold, AbsoluteDetectionThreshold);
            }

            // The window is sized from the image width even though here it spans rows.
            int HALF_WINDOW = (int)Math.Max(1.0, LaserWidth * W);

            int[] col = new int[H];
            for (int i = 0; i < W; i++)
            {
                int imax = -1, vmax = 0;
                // The pointer starts at column i and advances Width bytes per row, copying the
                // column into col; col is reused for every column.
                byte* b1 = (byte*)Image.Buffer;
                b1 += i;
                for (int j = 0; j < H; j++)
                {
                    col[j] = *b1;
                    b1 += Image.Width;
                    // Only rows at least HALF_WINDOW from the top and bottom can be the peak, so
                    // the centroid window stays inside col.
                    if (j >= HALF_WINDOW && j < (H - HALF_WINDOW) && col[j] > vmax)
                    {
                        imax = j;
                        vmax = col[imax];
                    }
                }
                if (vmax >= Threshold && imax != -1)
                {
                    double si = col[imax] * imax, sv = col[imax];
                    for (int i1 = HALF_WINDOW; i1 >= 1; i1--)
                    {
                        si += col[imax - i1] * (imax - i1); sv += col[imax - i1];
                        si += col[imax + i1] * (imax + i1); sv += col[imax + i1];
                    }
                    if (sv > 0)
                    {
                        // x is the column centre and y the refined row, both as fractions of the
                        // image size.
                        double x = (i + 0.5) / W;
                        double y = (si / sv + 0.5) / H;
                        al.Add(new vector(x, y));
                    }
                }
            }
            return al;
        }

        public unsafe static List<vector> DetectOnCols(Silhouette.Processing.ScanDataRecord.Frame frame, double LaserWidth, int Threshold, int calibrationTargetVersion)
        {
            ByteArray Image = new ByteArray(frame.Image.Width, frame.Image.Height);
            frame.Image.RedEnhanced(ref Image);
            List<vector> al = new List<vector>(Image.Width);
            double upp = (double)frame.DecimationFactor / (double)frame.InterpolationFactor / frame.SensorWidth;
            double vpp = (double)frame.DecimationFactor / (double)frame.InterpolationFactor / frame.SensorHeight;
            if (Threshold < 0)
            {
                double mean = Image.Mean;
                Threshold = (int)(mean * Profile.RelativeDetectionThreshold);
                Threshold = Math.Max(Threshold, AbsoluteDetectionThreshold);
            }

            // As in the row version, the window is derived from the sensor width.
            int HALF_WINDOW = (int)Math.Max(1.0, LaserWidth * frame.SensorWidth * frame.InterpolationFactor / frame.DecimationFactor);

            int[] col = new int[Image.Height];
            for (int i = 0; i < Image.Width; i++)
            {
                int imax = -1, vmax = 0;
                byte* b1 = (byte*)Image.Buffer;
                b1 += i;
                for (int j = 0; j < Image.Height; j++)
                {
                    col[j] = *b1;
                    b1 += Image.Width;
                    if (j >= HALF_WINDOW && j < (Image.Height - HALF_WINDOW) && col[j] > vmax)
                    {
                        imax = j;
                        vmax = col[imax];
                    }
                }
                if (vmax >= Threshold && imax != -1)
                {
                    double si = col[imax] * imax, sv = col[imax];
                    for (int i1 = HALF_WINDOW; i1 >= 1; i1--)
                    {
                        si += col[imax - i1] * (imax - i1); sv += col[imax - i1];
                        si += col[imax + i1] * (imax + i1); sv += col[imax + i1];
                    }
                    if (sv > 0)
                    {
                        double x = frame.RoiUlhHorizontalOffset + i * upp;
                        // The column index maps straight to x, and only the centroid refines y.
                        double y = frame.RoiUlhVerticalOffset + si / sv * vpp;
                        al.Add(new vector(x, y));
                    }
                }
            }
            Image.Dispose();
            
            // Check if the calibration target is a "version 1" (multi-stripe target) to apply specific correction to the stripe offset
            if (calibrationTargetVersion == 1)
            {
                // Multi stripe target decimation must be taken into account
                vector offset = new vector(0, 0);
                if (frame.DecimationFactor == 1)
                {
                    offset = new vector(0.25 / frame.SensorWidth, -0.25 / frame.SensorHeight);
                }
                else if (frame.DecimationFactor == 2 && frame.DecimationType == Silhouette.Processing.ScanDataRecord.DecimationType.Binning)
                {
                    offset = new vector(1.0 / frame.SensorWidth, 1.0 / frame.SensorHeight);
                }
                else if (frame.DecimationFactor == 4 && frame.DecimationType == Silhouette.Processing.ScanDataRecord.DecimationType.Binning)
                {
                    offset = new vector(2.5 / frame.SensorWidth, 2.5 / frame.SensorHeight);
                }

                for (int i = 0; i < al.Count; i++)
                {
                    al[i] += offset;
                }
            }

            return al;
        }

        public static List<vector> Detect(PixelArray Image, double offset, double width, double LaserWidth)
        {
            return Detect(Image, null, offset, width, LaserWidth);
        }

        /// <summary>
        /// Scans each row inside a column window and records one candidate per row. It then drops
        /// rows whose peak is at or below the relative threshold times the average window sum; the
        /// absolute floor is not used here.
        /// </summary>
        public static List<vector> Detect(PixelArray LaserOn, PixelArray LaserOff, double Left, double Width, double LaserWidth)
        {
            // Only a non-null LaserOff is size-checked; null means no background subtraction.
            if (LaserOff != null)
                if ((LaserOn.Width != LaserOff.Width) || (LaserOn.Height != LaserOff.Height))
                    throw new ArgumentOutOfRangeException("Image arrays must be same height x width");
            int H = LaserOn.Height;
            int W = LaserOn.Width;
            List<vector> stripeCenters = new List<vector>();
            List<int> stripePeaks = new List<int>();
            // Left and Width are fractions of image width; e.g. W=640, Left 0.25, Width 0.5 give
            // columns 160 to 479.
            int windowLeft = (int)(Left * W);
            int windowRight = windowLeft + (int)(Width * W);
            int HALF_WINDOW = (int)Math.Max(1, LaserWidth * W);
            int[] row = new int[W];
            int[] sums = new int[W];
            int WINDOW = HALF_WINDOW + 1;
            int NORM = WINDOW * WINDOW;
            for (int i = 0; i < W; i++)
                sums[i] = 0;
            long tot = 0;
            for (int i = 0; i < H; i++)
            {
                for (int j = windowLeft; j < windowRight; j++)
                {
                    pixel p = LaserOn[i, j];
                    // Redness is red minus the mean of green and blue, clamped at zero. The
                    // laser-off redness is subtracted, and the result is clamped again.
                    int val = p.r - (p.g + p.b) / 2;
                    val = val < 0 ? 0 : val;
                    if (LaserOff != null)
                    {
                        pixel po = LaserOff[i, j];
                        int valo = po.r - (po.g + po.b) / 2;
                        valo = valo < 0 ? 0 : valo;
                        val -= valo;
                    }
                    row[j] = val > 0 ? val : 0;
                }
                // imax defaults to the first searched column, so a row without signal still yields
                // a centre there with peak 0. The final filter always removes it, since the
                // threshold is never negative.
                int imax = windowLeft + HALF_WINDOW, vmax = 0;
                for (int j = windowLeft + HALF_WINDOW; j < windowRight - HALF_WINDOW; j++)
                {
                    // The weights are triangular, WINDOW−|offset|; e.g. HALF_WINDOW 2 gives
                    // weights 1, 2, 3, 2, 1.
                    int s = row[j] * WINDOW;
                    for (int ii = 1; ii <= HALF_WINDOW; ii++)
                        s += (row[j - ii] + row[j + ii]) * (WINDOW - ii);
                    sums[j] = s;
                    // tot gathers every weighted sum of every row, feeding the average used for
                    // the threshold.
                    tot += s;
                    if (s > vmax)
                    {
                        imax = j; vmax = s;
                    }
                }
                double usc = (imax + 0.5) / W;
                double vsc = (i + 0.5) / H;
                double shift = 0;
                int done = 0;
                // For each spacing ii below HALF_WINDOW/2, x/2 is the vertex of the parabola
                // through the sums at imax−ii, imax and imax+ii, so this runs only when
                // HALF_WINDOW ≥ 4. E.g. sums 80, 100, 60 at ii=1 give D=−60, N=20, x=−0.333, a
                // shift of −1/6 pixel toward the larger neighbour.
                for (int ii = 1; ii < HALF_WINDOW / 2; ii++)
                {
                    double D = sums[imax - ii] + sums[imax + ii] - 2 * sums[imax];
                    if (Math.Abs(D) > 1e-8)
                    {
                        double N = sums[imax - ii] - sums[imax + ii];
                        double x = (ii * N / D);
                        // Estimates whose vertex lies beyond ±ii/2 are discarded; the accepted
                        // ones are averaged.
                        if (x > (-ii) && x < ii)
                        {
                            shift += x / 2.0 / W;
                            done++;
                        }
                    }
                }
                if (done > 0)
                    usc += shift / done;
                stripeCenters.Add(new vector(usc, vsc));
                stripePeaks.Add(vmax);
            }
            // This is the integer average weighted sum per searched pixel, and it needs the window
            // to be wider than 2·HALF_WINDOW columns.
            tot /= (windowRight - windowLeft - 2 * HALF_WINDOW) * H;
            int T = (int)((tot) * RelativeDetectionThreshold);
            int n = 0;
            // Centres and peaks are removed in step so their indices stay aligned; n advances only
            // when nothing is removed.
            while (n < stripePeaks.Count)
            {
                if (stripePeaks[n] <= T)
                {
                    stripePeaks.RemoveAt(n);
                    stripeCenters.RemoveAt(n);
                }
                else
                    n++;
            }

            return stripeCenters;
        }
        /// <summary>
        /// This function filters vectors which lie in a single row
        /// only multi-row stripes are kept
        /// </summary>
        /// <param name="raw">profile to be filtered</param>

        public static List<vector> Filter(double MinLength, List<vector> raw)
        {
            // With fewer than three points, the same list is returned unfiltered.
            if (raw.Count < 3)
                return raw;
            double[] diffs_raw = new double[raw.Count - 1];
            List<double> sorted = new List<double>(raw.Count - 1);
            for (int i = 0; i < raw.Count - 1; i++)
            {
                diffs_raw[i] = Math.Abs(raw[i + 1][0] - raw[i][0]);
                sorted.Add(diffs_raw[i]);
            }
            sorted.Sort();
            // The middle sorted x step (the upper of two for even counts) sets a jump threshold of
            // 20 times itself. E.g. a median of 0.001 gives 0.02, and a zero median makes any x
            // change a break.
            double median = sorted[sorted.Count / 2];
            double thres = median * 20.0;
            List<int> start = new List<int>(), lengths = new List<int>();
            int i_curr =0;
            start.Add(i_curr);
            for (; i_curr < diffs_raw.Length; i_curr++)
            {
                // A jump after point i_curr ends the current run at that point, inclusive, and
                // starts the next run at i_curr+1.
                if (diffs_raw[i_curr] > thres)
                {
                    lengths.Add(i_curr - start[start.Count - 1] + 1);
                    start.Add(i_curr + 1);
                }
            }
            // After the loop, i_curr equals raw.Count−1, so the last run extends to the final
            // point.
            lengths.Add(i_curr - start[start.Count - 1] + 1);

            List<vector> retVal = new List<vector>(raw.Count);

            for (int i = 0; i < lengths.Count; i++)
            {
                // The span is the run's last y minus its first y, signed, so a run with falling y
                // never passes a positive MinLength.
                double p = raw[start[i] + lengths[i] - 1][1] - raw[start[i]][1];
                if (p > MinLength)
                    retVal.AddRange(raw.GetRange(start[i], lengths[i]));
            }
            return retVal;
        }
    }
}
