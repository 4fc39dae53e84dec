/*
 * Fits a point, a line and a plane to a 3-D point cloud. The constructor centres the points on
 * their mean and takes an SVD of the centred 3×N coordinate matrix. It keeps two left singular
 * vectors as the line direction and the plane normal, then measures the RMS residual of each fit.
 * The Best* properties rebuild the features from that stored state, and the *Like ratios compare
 * the three residuals. Rejected input leaves all errors at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Galtetec.Geometry
{
    public class bestfit
    {
        /// <summary>
        /// A feature fits structure provides the best point, line and plane features fitted to a set of 3-D points
        /// </summary>
        
        private bool ok; private DotNetMatrix.SingularValueDecomposition svd;
        public bestfit(List<vector> pointcloud)
        {
            // At least three points are needed; a null or shorter list skips all work.
            ok = pointcloud != null && pointcloud.Count > 2;
            if (ok)
            {
                double[][] pc = new double[][] { new double[pointcloud.Count], new double[pointcloud.Count], new double[pointcloud.Count] };
                for (int i = 0; i < pointcloud.Count; i++)
                {
                    // A point that is not 3-D stops the loop and the whole fit.
                    ok = pointcloud[i].dim == 3;
                    if (!ok) break;
                    pc[0][i] = pointcloud[i][0];
                    pc[1][i] = pointcloud[i][1];
                    pc[2][i] = pointcloud[i][2];
                    cog += pointcloud[i];
                }
                if (ok)
                {
                    cog /= (double)pointcloud.Count;
                    for (int i = 0; i < pointcloud.Count; i++)
                    {
                        pc[0][i] -= cog[0];
                        pc[1][i] -= cog[1];
                        pc[2][i] -= cog[2];
                    }
                    DotNetMatrix.GeneralMatrix A = new DotNetMatrix.GeneralMatrix(pc);
                    svd = new DotNetMatrix.SingularValueDecomposition(A, true, false);
                    if (ok)
                    {
                        // U's columns follow falling singular value, so column 2 is the direction
                        // of least spread (the plane normal) and column 0 the direction of most
                        // spread (the line direction).
                        normal = new vector(svd.GetU().GetMatrix(0, 2, 2, 2).ColumnPackedCopy);
                        ray = new vector(svd.GetU().GetMatrix(0, 2, 0, 0).ColumnPackedCopy);
                        
                        line l = BestLine;
                        plane p = BestPlane;
                        for (int i = 0; i < pointcloud.Count; i++)
                        {
                            vector v = pointcloud[i] - cog;
                            err[0] += v.NormSqr;
                            // The line residual is measured to the closest point on the line,
                            // found from the projection parameter that & returns.
                            v = pointcloud[i] - l.Eval((pointcloud[i] & l));
                            err[1] += v.NormSqr;
                            v = pointcloud[i] - (pointcloud[i] & p);
                            err[2] += v.NormSqr;
                        }
                        // E.g. points (0,0,0), (1,0,0), (2,0,0) give cog (1,0,0) and PointError
                        // √(2/3) ≈ 0.816.
                        err[0] = Math.Sqrt(err[0] / pointcloud.Count);
                        err[1] = Math.Sqrt(err[1] / pointcloud.Count);
                        err[2] = Math.Sqrt(err[2] / pointcloud.Count);
                    }
                }
            }
        }
        private vector cog = new vector(3);
        private vector normal = new vector(3);
        private vector ray = new vector(3);
        private double[] err = new double[3];

        public vector BestPoint
        { get { return cog; } }

        public line BestLine
        { get { return new line(cog, ray); } }

        public plane BestPlane
        {
            get
            {
                plane p = new plane(normal, -vector.Dot(normal, cog));
                return p.Normalize;
            }
        }
        public double PointError
        { get { return err[0]; } }
        public double LineError
        { get { return err[1]; } }
        public double PlaneError
        { get { return err[2]; } }

        /// <summary>
        /// Each ratio multiplies the other two errors and divides by its own error squared, so it
        /// grows as that fit beats the others; 1e-10 avoids dividing by zero.
        /// </summary>
        public double PointLike
        { get { return err[1] * err[2] / (err[0] * err[0] + 1e-10); } }
        public double LineLike
        { get { return err[0] * err[2] / (err[1] * err[1] + 1e-10); } }
        public double PlaneLike
        { get { return err[0] * err[1] / (err[2] * err[2] + 1e-10); } }
    }
}
