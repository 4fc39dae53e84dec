using DotNetMatrix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Fits a model of the form z = f(x,y) to 2D points.
    /// Model is of the form z = SUM<n:c[n] * sqrt((x-xCentres[n])^2 + (y-yCentres[n])^2 + c^2)>
    /// where rho controls the smoothness.
    /// </summary>
    public class Spline2D
    {

        internal int n;
        internal int p;
        internal double c;
        /// <summary>
        /// Deduplicated input points with x, y and z; coefficient i belongs to centre i.
        /// </summary>
        public List<vector> centres;
        internal double[] coeffs;

        /// <summary>
        /// Construct a new Spline2D with default constructor p = 1 (planar fit)
        /// </summary>
        public Spline2D()
        {
            p = 1;
        }

        /// <summary>
        /// n is set to zero whenever a fit fails, so false means Eval returns NaN.
        /// </summary>
        public bool OK { get { return n > 0; } }
        /// <summary>
        /// Perform spline fit with constant offset from linear interpolation (c=0)
        /// </summary>
        public bool Fit(List<vector> xyz)
        {
            return Fit(xyz, 0.0);
        }
        /// <summary>
        /// Perform spline fit with constant offset c from linear interpolation
        /// </summary>
        /// <param name="xyz"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public bool Fit(List<vector> xyz, double c)
        {
            return Fit(xyz, c, 0.0);
        }
        /// <summary>
        /// Perform spline fit with constant offset c from linear interpolation,
        /// and with a smoothing matrix of constant trace <rho>
        /// </summary>
        /// <param name="xyz"></param>
        /// <param name="c"></param>
        /// <param name="rho"></param>
        /// <returns></returns>
        public bool Fit(List<vector> xyz, double c, double rho)
        {
            n = 0;

            // Determine number of polynomial terms from the model order
            int dim = 0;
            if (p == 0) { dim = 1; } // simple kriging fit
            else if (p == 1) { dim = 3; } // linear model fit
            else if (p == 2) { dim = 6; } // quadratic model fit
            else return false;

            this.c = c;

            // Find unique centres
            centres = new List<vector>(xyz.Count);
            foreach (vector xy in xyz) centres.Add(xy);
            // Points within 1e-5 of each other are merged; this keeps duplicate rows out of the
            // matrix, which would make it singular.
            vector.RemoveDuplicates(ref centres, 1e-5);
            // Find number of unique centres
            n = centres.Count;
            // At least four distinct centres are required.
            if (n < 4) { n = 0; return false; }

            // Fill in bigmatrix big = {kv, pv'}, {pv, 0}
            // bigmatrix is (n+dim) square
            GeneralMatrix bigmatrix = new GeneralMatrix(n + dim, n + dim);

            double c2 = c * c;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    // The diagonal holds c plus rho, not the kernel value sqrt(c*c)=|c|; rho adds
                    // smoothing, so the surface no longer passes exactly through the points.
                    if (i == j) { bigmatrix.Array[i][j] = c + rho; }
                    else
                    {
                        double dx = centres[j][0] - centres[i][0];
                        double dy = centres[j][1] - centres[i][1];
                        double dsq = dx * dx + dy * dy + c2;
                        double toadd=Math.Sqrt(dsq);
                        bigmatrix.Array[i][j] = toadd;
                    }
                } // for j
                // The side constraints make the kernel weights orthogonal to the polynomial terms;
                // column order n, n+1 and so on must match the order in Eval.
                bigmatrix.Array[i][n] = 1.0; // offset
                if (p > 0)
                {
                    bigmatrix.Array[i][n + 1] = centres[i][0];
                    bigmatrix.Array[i][n + 2] = centres[i][1];
                    if (p > 1)
                    {
                        bigmatrix.Array[i][n + 3] = centres[i][0] * centres[i][0];
                        bigmatrix.Array[i][n + 4] = centres[i][1] * centres[i][1];
                        bigmatrix.Array[i][n + 5] = centres[i][0] * centres[i][1];
                    }
                } //if (p > 0)
            } // for i


            for (int j = 0; j < n; j++)
            {
                bigmatrix.Array[n][j] = 1.0; // offset
                if (p > 0)
                {
                    bigmatrix.Array[n + 1][j] = centres[j][0];
                    bigmatrix.Array[n + 2][j] = centres[j][1];
                    if (p > 1)
                    {
                        bigmatrix.Array[n + 3][j] = centres[j][0] * centres[j][0];
                        bigmatrix.Array[n + 4][j] = centres[j][1] * centres[j][1];
                        bigmatrix.Array[n + 5][j] = centres[j][0] * centres[j][1];
                    }
                } //if (p > 0)
            
            } // for j

            GeneralMatrix rhs = new GeneralMatrix(n+dim,1);
            // The last dim entries of the right-hand side stay zero, which enforces those
            // constraints.
            rhs.Array.Initialize();
            for (int i = 0; i < n; i++)
                rhs.Array[i][0] = centres[i][2];

            GeneralMatrix soln = bigmatrix.Solve(rhs);
            coeffs = soln.RowPackedCopy; // faster than soln.ColumnPackedCopy; should be just as valid

            for (int i = 0; i < coeffs.Length; i++)
            {
                // A NaN in the solution is treated as a failed fit, leaving the object unusable
                // until the next successful Fit.
                if (double.IsNaN(coeffs[i])) { n = 0; return false; }
            }
            return true;
        }

        public void GetResiduals(ref double max, ref double rms)
        {
            max = rms = double.NaN;
            if (n == 0) return;
    
            max = rms = 0.0;
            foreach (vector xyz in centres)
            {
                double z = Eval(xyz);
                double dz = z - xyz.z;
                // max keeps its sign and holds the residual with the largest magnitude.
                if (Math.Abs(dz) > Math.Abs(max)) max = dz;
                rms = rms + dz * dz;
            }
            rms = Math.Sqrt(rms / centres.Count);
        }

        /// <summary>
        /// Perform spline fit with constant offset from linear interpolation (c=0)
        /// </summary>
        public bool Fit(List<vector> xy,List<double> z)
        {
                return Fit(xy, z, 0.0);
        }
        /// <summary>
        /// Perform spline fit with constant offset c from linear interpolation
        /// </summary>
        /// <param name="xyz"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public bool Fit(List<vector> xy, List<double> z, double c)
        {
            return Fit(xy, z, c, 0.0);
        }
        /// <summary>
        /// Perform spline fit with constant offset c from linear interpolation,
        /// and with a smoothing matrix of constant trace <rho>
        /// </summary>
        /// <param name="xyz"></param>
        /// <param name="c"></param>
        /// <param name="rho"></param>
        /// <returns></returns>
        public bool Fit(List<vector> xy, List<double> z, double c, double rho)
        {
            if (xy.Count != z.Count) return false;
            List<vector> xyz = new List<vector>(xy.Count);
            for (int i = 0; i < xy.Count; i++)
                xyz.Add(xy[i] | z[i]);
            return Fit(xyz, c, rho);
        }





        /// <summary>
        /// Evaluate spline given coefficients and contour centres
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public double Eval(double x, double y)
        {
            double z = double.NaN;
            double c2 = c * c;
            if (n == 0) return z;
            z = 0.0;
            for (int i = 0; i < n; i++)
            {
                double dx = centres[i][0] - x;
                double dy = centres[i][1] - y;
                double dsq = dx * dx + dy * dy + c2;
                if (dsq > 0.0)
                {
                    double toadd = Math.Sqrt(dsq);
                    z = z + coeffs[i] * toadd;
                }
            }
            z = z + coeffs[n];
            if (p > 0)
            {
                z = z + coeffs[n + 1] * x + coeffs[n + 2] * y;
                if (p > 1)
                {
                    z = z + coeffs[n + 3] * x * x + coeffs[n + 4] * y * y + coeffs[n + 5] * x * y;
                }
            }
            return z;
        }
        public double Eval(vector xy)
        {
            return Eval(xy[0], xy[1]);
        }

        /// <summary>
        /// Bisects along the ray from the origin through direction, between the heights in zLimits;
        /// it returns NaN if the ray has no z component or does not converge within maxIterations.
        /// </summary>
        public vector Intersect(vector direction, Tuple<double, double> zLimits, double convergence = 1e-5, int maxIterations = 50)
        {
            //https://en.wikipedia.org/wiki/Bisection_method
            if (direction.z == 0) return vector.NaN();

            double min = Math.Min(zLimits.Item1, zLimits.Item2);
            double max = Math.Max(zLimits.Item1, zLimits.Item2);

            // Scaling by min/z gives the point on the ray whose z equals min.
            vector point1 = min / direction.z * direction;
            vector point2 = max / direction.z * direction;

            double z_pt1 = Eval(point1);
            double residual_z = double.MaxValue;
            int iterations = 0;
            vector pt3 = vector.NaN();
            while(Math.Abs(residual_z) > convergence && iterations++ < maxIterations)
            {
                // find mid point of intervals
                pt3 = (point1 + point2) / 2;
                double z_pt3 = Eval(pt3);

                // evaluate residual at new point
                double residual_pt1 = point1.z - z_pt1;
                residual_z = pt3.z - z_pt3;

                // This keeps the half in which the ray goes from below the surface to above it,
                // which assumes point1 starts below the surface.
                if((residual_pt1 < 0) && (residual_z < 0))
                {
                    // half the interval
                    point1 = pt3;

                    // update value of spline at point1
                    z_pt1 = z_pt3;
                }
                else
                {
                    // half the interval
                    point2 = pt3;
                    
                    // dont need to update value of spline at point2, don't need it.
                }
            }

            // A result reached on the last allowed iteration also counts as a failure.
            if (iterations < maxIterations)
            {
                return pt3;
            }
            else
            {
                return vector.NaN();
            }
        }




        public static double Test()
        {
            int N = 1000;
            List<vector> xyz = new List<vector>(N);
            Random rnd = new Random();

            for (int i = 0; i < N; i++)
            {
                // test function
                double x = rnd.NextDouble();
                double y = rnd.NextDouble();
                double z = Math.Cos(x) * Math.Sin(y);

                xyz.Add(new vector(x,y,z));
            }

            // add deliberate duplicate to test robustness
            xyz[1] = xyz[0];

            Spline2D spline = new Spline2D();
            spline.Fit(xyz);

            double maxerror = 0.0;
            foreach (vector p in xyz)
                maxerror = Math.Max(maxerror, Math.Abs(p[2] - spline.Eval(p[0],p[1])));

            return maxerror;
        }
    }
}
