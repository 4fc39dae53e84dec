/// <summary>
/// Provides functionality for a cubic spline interpolation of monotonically increasing data points.
/// Typically used to fit contour and profile data.
/// Does not provide smoothing as per Hastie's "Elements of Statistical Learning" (Springer 2013 2nd Edition) and other methods
/// This is not a cubic spline that extrapolates beyond the endpoints.
/// </summary>
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Stores the fit as one cubic per interval of xx, which Eval evaluates and Filter prunes.
    /// Every constructor fits at once, and Filter(double) refits in place.
    /// </summary>
    public class Spline
    {
        protected int n; // number of data pts
        /// <summary>
        /// xx and yy hold the n data points at indices 1..n. xx[0] and xx[n+1] are mirrored ghost
        /// knots, and the ends of yy stay 0.
        /// </summary>
        protected double[] xx, yy;
        /// <summary>
        /// coeff[k, i] is the coefficient of power k for the piece starting at xx[i], for i = 0..n.
        /// Pieces 0 and n are the linear extensions beyond the data.
        /// </summary>
        protected double[,] coeff;
        /// <summary>
        /// Index of the piece Eval used last, kept so that repeated queries in the same interval
        /// skip the search.
        /// </summary>
        protected int low;


        public double[] x
        {
            get
            {
                double[] xOut = new double[n];
                // Returns a new array of the data x values without the ghost knots, so changing it
                // does not affect the spline.
                for (int i = 0; i < n; i++) xOut[i] = xx[i + 1];
                return xOut;
            }
        }
        public double[] y
        {
            get
            {
                double[] yOut = new double[n];
                for (int i = 0; i < n; i++) yOut[i] = yy[i + 1];
                return yOut;
            }
        }
        public List<vector> xy
        {
            get
            {
                List<vector> points = new List<vector>(n);
                for (int i = 0; i < n; i++)
                    points.Add(new vector(xx[i + 1], yy[i + 1]));
                return points;
            }
        }

        /// <summary>
        /// Length lets callers fit only the first Length entries of longer arrays.
        /// </summary>
        public Spline(double[] x, double[] y) : this(x,y,x.Length) { }
        public Spline(double[] x, double[] y, int Length)
        {
            Fit(x, y, Length);
        }
        public Spline(List<vector> xy) : this(xy, xy.Count) { }
        public Spline(List<vector> xy, int Length)
        {
            Fit(xy, Length);
        }

        protected void Fit(List<vector> xy)
        {
            Fit(xy, xy.Count);
        }
        protected void Fit(List<vector> xy, int Length)
        {
            // All xy entries are copied, but only the first Length are fitted. Components 0 and 1
            // serve as x and y.
            double[] x = new double[xy.Count];
            double[] y = new double[xy.Count];
            for (int i = 0; i < xy.Count; i++)
            {
                x[i] = xy[i][0];
                y[i] = xy[i][1];
            }
            Fit(x, y, Length);
        }

        protected void Fit(double[] x, double[] y) 
        {
            Fit(x, y, x.Length);
        }
        /// <summary>
        /// x must be strictly increasing: the search in Eval assumes ascending knots, and equal
        /// neighbours give a zero dx that is divided by.
        /// </summary>
        protected void Fit(double[] x, double[] y, int Length)
        {
            n = Length;

            // error checking
            if (n < 3) throw new System.ArgumentOutOfRangeException("three or more points required");
            // Fewer than three points, or arrays shorter than Length, throw
            // ArgumentOutOfRangeException.
            if (x.Length < Length || y.Length < Length) throw new System.ArgumentOutOfRangeException("insufficient input data");

            // initialize the data
            xx = new double[n + 2];
            yy = new double[n + 2];
            coeff = new double[4, n + 1];

            // data pts from arrays to arrays with room for knots at both ends
            // based on kspline.c

            double[] dx = new double[n + 1];
            double[] c0 = new double[n + 1];
            double[] c1 = new double[n + 1];
            double[] c2 = new double[n + 1];
            double[] r = new double[n + 1];
            double[] sml = new double[n + 1];
            double[] smm = new double[n + 1];
            double[] smr = new double[n + 1];
            double[] q1 = new double[n + 1];
            double[] q2 = new double[n + 1];

            double avx, a32, f3, f2, u3, u1;
            int nm1;
            for (int i = 0; i < n; i++)
            {
                xx[i + 1] = x[i];
                yy[i + 1] = y[i];
            }
            // The ghost knots mirror the spacing at each end: x = 1, 2, 4 gives xx = 0, 1, 2, 4,
            // 6.
            xx[0] = 2.0 * x[0] - x[1];
            xx[n + 1] = 2.0 * x[n - 1] - x[n - 2];
            avx = 0.0;
            for (int i = 1; i < n; i++)
            {
                dx[i] = xx[i + 1] - xx[i];
                avx = avx + dx[i];
            }
            // avx is the mean data spacing, and a32 = 1/(1 + 5·avx³) sets the weights used below.
            // With avx = 1, a32 = 1/6, so f3 = 5 and f2 = 1/3. As avx shrinks, a32 approaches 1
            // and f3 approaches 0.
            avx = avx / (double)(n - 1);
            a32 = 1.0 / (1.0 + 5 * avx * avx * avx);
            for (int i = 1; i < n - 1; i++)
            {
                // c0, c1 and c2 weight three neighbouring y values to form the second divided
                // difference centred on data point i.
                c0[i] = 1.0 / dx[i];
                c1[i] = -1.0 / dx[i] - 1.0 / dx[i + 1];
                c2[i] = 1.0 / dx[i + 1];
            }
            for (int i = 1; i < n - 3; i++)
            {
                // Builds the diagonal (r) and the first and second sub-diagonals (sml, smr) of the
                // products of these weights, a symmetric five-band matrix. The last rows are
                // written out after the loop.
                r[i] = c0[i] * c0[i] + c1[i] * c1[i] + c2[i] * c2[i];
                sml[i + 1] = c1[i] * c0[i + 1] + c2[i] * c1[i + 1];
                smr[i + 2] = c2[i] * c0[i + 2];
            }
            r[n - 3] = c0[n - 3] * c0[n - 3] + c1[n - 3] * c1[n - 3] + c2[n - 3] * c2[n - 3];
            sml[n - 2] = c1[n - 3] * c0[n - 2] + c2[n - 3] * c1[n - 2];
            r[n - 2] = c0[n - 2] * c0[n - 2] + c1[n - 2] * c1[n - 2] + c2[n - 2] * c2[n - 2];
            f3 = 6.0 * (1.0 - a32);
            f2 = 2.0 * a32;
            for (int i = 1; i < n - 3; i++)
            {
                // Scales the band: spacing terms weighted by f2 and a32, plus f3 times the weight
                // products.
                r[i] = f2 * (xx[i + 2] - xx[i]) + f3 * r[i];
                sml[i + 1] = a32 * dx[i + 1] + f3 * sml[i + 1];
                smr[i + 2] = f3 * smr[i + 2];
            }
            r[n - 3] = f2 * (xx[n - 1] - xx[n - 3]) + f3 * r[n - 3];
            sml[n - 2] = a32 * dx[n - 2] + f3 * sml[n - 2];
            r[n - 2] = f2 * (xx[n] - xx[n - 2]) + f3 * r[n - 2];
            for (int i = 1; i < n - 1; i++)
                q1[i] = c0[i] * y[i - 1] + c1[i] * y[i] + c2[i] * y[i + 1];
            sml[1] = 0.0;
            smr[1] = 0.0;
            smr[2] = 0.0;
            for (int i = 1; i < n - 3; i++)
            {
                // Factorizes the band as L·Lᵀ in place: r becomes L's diagonal and sml and smr its
                // sub-diagonals, after their first entries were cleared above.
                r[i] = Math.Sqrt(r[i] - sml[i] * sml[i] - smr[i] * smr[i]);
                sml[i + 1] = (sml[i + 1] - smr[i + 1] * sml[i]) / r[i];
                smr[i + 2] = smr[i + 2] / r[i];
            }
            r[n - 3] = Math.Sqrt(r[n - 3] - sml[n - 3] * sml[n - 3] - smr[n - 3] * smr[n - 3]);
            sml[n - 2] = (sml[n - 2] - smr[n - 2] * sml[n - 3]) / r[n - 3];
            r[n - 2] = Math.Sqrt(r[n - 2] - smr[n - 2] * smr[n - 2] - sml[n - 2] * sml[n - 2]);
            // Forward substitution solves L·z = q1 into q2.
            q2[1] = q1[1] / r[1];
            q2[2] = (q1[2] - sml[2] * q2[1]) / r[2];
            for (int i = 3; i < n - 1; i++)
                q2[i] = (q1[i] - smr[i] * q2[i - 2] - sml[i] * q2[i - 1]) / r[i];
            // Back substitution with Lᵀ finishes q2 as the solution of the band system.
            q2[n - 2] = q2[n - 2] / r[n - 2];
            q2[n - 3] = (q2[n - 3] - sml[n - 2] * q2[n - 2]) / r[n - 3];
            for (int i = n - 4; i > 0; i--)
                q2[i] = (q2[i] - sml[i + 1] * q2[i + 1] - smr[i + 2] * q2[i + 2]) / r[i];
            nm1 = n - 1;
            // fit spline, store coefficients
            coeff[0, 1] = y[0] - f3 * c0[1] * q2[1];
            // The fitted values at the knots are y minus f3 times the weights applied to q2, so
            // they equal y only when f3 is 0, that is when a32 is 1. coeff[2] is 3·a32·q2, half
            // the second derivative, and 0 at the first knot.
            coeff[0, 2] = y[1] - f3 * (c1[1] * q2[1] + c0[2] * q2[2]);
            coeff[2, 1] = 0.0;
            coeff[2, 2] = 3.0 * a32 * q2[1];
            coeff[2, 3] = 3.0 * a32 * q2[2];
            for (int i = 3; i < n - 1; i++)
            {
                coeff[0, i] = y[i - 1] - f3 * (c2[i - 2] * q2[i - 2] + c1[i - 1] * q2[i - 1] + c0[i] * q2[i]);
                coeff[2, i + 1] = 3.0 * a32 * q2[i];
            }
            coeff[2, n - 1] = 3.0 * a32 * q2[n - 2];
            coeff[0, n - 1] = y[n - 2] - f3 * (c2[n - 3] * q2[n - 3] + c1[n - 2] * q2[n - 2]);
            coeff[0, n] = y[n - 1] - f3 * c2[n - 2] * q2[n - 2];
            // left extension
            coeff[0, 0] = 0.0;
            // Piece 0 starts at zero. Its value and slope are set at the end, once piece 1's slope
            // is known.
            coeff[1, 0] = 0.0;
            coeff[2, 0] = 0.0;
            coeff[3, 0] = 0.0;
            // right extension
            coeff[2, n] = 0.0;
            // The last piece is linear and continues with the slope at xx[n].
            coeff[3, n] = 0.0;
            for (int i = 1; i < n; i++)
            {
                // From the quadratic terms at both ends of each piece and its width follow the
                // cubic term and the slope, so that the value and curvature meet the next piece at
                // xx[i+1].
                coeff[3, i] = (coeff[2, i + 1] - coeff[2, i]) / (3.0 * dx[i]);
                coeff[1, i] = (coeff[0, i + 1] - coeff[0, i]) / dx[i] - (coeff[2, i] + coeff[3, i] * dx[i]) * dx[i];
            }
            // Slope at xx[n], taken as the derivative of piece n−1 at its right end.
            coeff[1, n] = coeff[1, nm1] + coeff[2, nm1] * 2.0 * dx[nm1] + coeff[3, nm1] * 3.0 * dx[nm1] * dx[nm1];
            dx[0] = xx[1] - xx[0];
            // Extends piece 1 backward from xx[1] to the ghost knot with the same slope.
            coeff[0, 0] = coeff[0, 1] - dx[0] * coeff[1, 1];
            coeff[1, 0] = coeff[1, 1];
        }

        /// <summary>
        /// Evaluate spline for point x.
        /// Returns value of f(x) if within range=[xx[1],xx[n]].
        /// Extrapolates for points outside range.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double Eval(double x)
        {
            int mid;
            // The cache check must come first; after a refit, low can be stale and out of range,
            // so it is bounds-checked before use and then reset by the search.
            if (low > n || !(x >= xx[low] && x < xx[low + 1]))
            {
                // needs relocation
                low = 0;
                // Binary search for the largest knot at or below x over indices 0..n. Example with
                // n = 4 and xx[2] ≤ x < xx[3]: mid 2 sets low to 2, mid 3 sets high to 3, and the
                // result is 2. Queries below xx[1] land on piece 0, and those at or above xx[n]
                // land on piece n, the linear extensions.
                int high = n + 1;
                while (high - low > 1)
                {
                    mid = ((high - low) / 2) + low;

                    if (x >= xx[mid])
                        low = mid;
                    else
                        high = mid;
                }
            }

            double dx = x - xx[low];

            // Horner evaluation of the cubic in the offset from the start of the piece.
            return coeff[0, low] + dx * (coeff[1, low] + dx * (coeff[2, low] + dx * coeff[3, low]));
        }

        /// <summary>
        /// Refits on the surviving points, and Fit throws if fewer than three remain.
        /// </summary>
        public void Filter(double MinLength)
        {
            double[] x, y;
            Filter(MinLength, out x, out y);
            Fit(x, y);
        }

        public void Filter(double MinLength, out List<vector> xy)
        {
            double[] x, y;
            Filter(MinLength, out x, out y);
            xy = new List<vector>(x.Length);
            for (int i = 0; i < x.Length; i++)
                xy.Add(new vector(x[i],y[i]));
        }
        public void Filter(double MinLength, out double[] x, out double[] y)
        {
            double[] dddxx = new double[n];
            List<double> aa = new List<double>();
            for (int i = 0; i < n; i++)
            {
                // dddxx[i] is the jump in the cubic coefficient at knot xx[i+1]. coeff[3] is 0 for
                // both linear end pieces.
                dddxx[i] = Math.Abs(coeff[3, i] - coeff[3, i + 1]);
                aa.Add(dddxx[i]);
            }
            aa.Sort();
            // The cut-off is ten times the upper median of the jumps. Example: jumps 9, 1, 2, 50,
            // 1 sort to 1, 1, 2, 9, 50, so the median is 2 and the threshold is 20.
            double stdvar = aa[aa.Count / 2];
            double threshold = stdvar * 10;


            // segment the spline
            List<int> begin = new List<int>();
            List<int> length = new List<int>();
            int icount = 0;
            // Splits the jumps into runs below the threshold. With the jumps above, index 0 starts
            // a run that stops at 50, giving begin 0 and length 3. The 50 is skipped, and index 4
            // then gives begin 4 and length 1.
            while (icount < dddxx.Length)
            {
                //advance to first element at or below threshold
                while (icount < dddxx.Length && dddxx[icount] > threshold) icount++;

                if (icount < dddxx.Length)
                {
                    // start new segment
                    begin.Add(icount++);
                    // advance past elements below threshold
                    while (icount < dddxx.Length && dddxx[icount] < threshold) icount++;
                    length.Add(icount - begin[begin.Count - 1]);
                }
            }

            List<double> xout = new List<double>();
            List<double> yout = new List<double>();
            for (int i = 0; i < length.Count; i++)
            {
                // only copy if greater than MinLength
                double dist = xx[begin[i] + length[i]] - xx[begin[i] + 1];
                if (dist > MinLength)
                {
                    for (int j = 0; j < length[i]; j++)
                    {
                        // The +1 turns a jump index into its knot in the 1-based storage.
                        int index = begin[i] + j + 1;
                        xout.Add(xx[index]);
                        yout.Add(yy[index]);
                    }
                }
            }
            x = new double[xout.Count];
            y = new double[yout.Count];
            xout.CopyTo(x);
            yout.CopyTo(y);

        }

        public static void Test()
        {
            int N = 50;
            double[] x = new double[N];
            double[] y = new double[N];
            Random rnd = new Random();
            for (int i = 0; i < N; i++)
            {
                x[i] = (double)6 * i / N;
                // Fits 50 samples of sin on [0, 5.88] with up to 0.2 of random noise added.
                y[i] = Math.Sin(x[i]) + 0.2 * rnd.NextDouble();
            }

            Console.WriteLine("Input values");
            for (int i = 0; i < N; i++)
                Console.WriteLine("[{0}, {1}],", x[i], y[i]);

            Spline spline = new Spline(x, y);

            Console.WriteLine("Model values");
            // start at xx[0], and move to  xx[n]
            double dx = (spline.xx[N + 1] - spline.xx[0]) / (2 * N);
            // The step is (xx[N+1] − xx[0])/(2N), so i from −N/2 to 5N/2−1 runs from a quarter of
            // that range below xx[0] to about 1.24 ranges above it, covering both extrapolation
            // pieces.
            for (int i = -N / 2; i < 5 * N / 2; i++)
            {
                double myx = spline.xx[0] + dx * i;
                double y0 = spline.Eval(myx);
                Console.WriteLine("[{0}, {1}],", myx, y0);
            }
        }
    }
}
