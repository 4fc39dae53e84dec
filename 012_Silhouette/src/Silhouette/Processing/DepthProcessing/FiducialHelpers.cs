using System;
using System.Collections.Generic;
using System.Drawing;
using Silhouette.Processing.Camera;
using Silhouette.Processing.ImageProcessing;
using Silhouette.Processing.SurfaceModelling;
using Galtetec.Geometry;
using log4net;

namespace Silhouette.Processing.DepthProcessing
{
    /// <summary>
    /// Derives a scale factor from a circular fiducial of known diameter and the 3D points around
    /// it.
    /// </summary>
    public static class FiducialHelpers
    {
        #region Logging
        private static readonly ILog Log = LogManager.GetLogger(typeof(FiducialHelpers));
        #endregion

        public static double CalculateScale(Pointcloud pointcloud, CameraParameters camera, Fiducial fiducial, double fiducialDiameter)
        {
            // Every failure path returns NaN rather than throwing, so callers must test with
            // Double.IsNaN.
            if (pointcloud == null || camera == null || fiducial == null || Double.IsNaN(fiducialDiameter))
            {
                Log.Warn("Scaling from fiducial called with null input");
                return Double.NaN;
            }

            // First construct a polygon encircling the fiducial, so that we can see which points are on the fiducial and which are not.

            // Approximate the fiducial with a circle in the image

            var cx = camera.U2LocX(fiducial.Center.X);

            // The centre is converted from normalised UV to pixel location. MajorAxis is used as a
            // radius in that same pixel space.
            var cy = camera.V2LocY(fiducial.Center.Y);

            // Draw a circle of 20 points about the fiducial

            var boundary2D = new List<PointF>();

            // Twenty points give one vertex every 18 degrees, which is enough for a polygon that
            // approximates the circle.
            for (var i = 0; i < 20; i++)
            {
                var angle = 2 * Math.PI * i / 20.0;

                // Sin drives x and Cos drives y. For a circle this only changes where the first
                // vertex sits, not the shape.
                boundary2D.Add(new PointF(Convert.ToSingle(cx + Math.Sin(angle) * fiducial.MajorAxis), Convert.ToSingle(cy + Math.Cos(angle) * fiducial.MajorAxis)));
            }

            // Partition the pointcloud according to the new circular boundary

            var classification = DepthProcessing.Partition(pointcloud, camera, boundary2D, null, null);

            // A result of the wrong length would throw later in ExtractPoints, so it is rejected
            // here.
            if (classification == null || classification.Length != pointcloud.Count)
            {
                Log.Warn("Fiducial partitioning returned incorrect classification");

                return Double.NaN;
            }

            // Take just the points inside the surface defining the fiducial

            var pointsToFit = pointcloud.ExtractPoints(classification, DepthProcessing.PartitionResult.inside);

            // Using the selected points, fit a spline surface

            if (pointsToFit == null || pointsToFit.Count == 0)
            {
                // With no points inside the circle there is nothing to fit a surface to.
                Log.Warn("Insufficient 3D points located near the fiducial");

                return Double.NaN;
            }

            var dots = new Spline2D();

            dots.Fit(pointsToFit.Points);

            // A failed fit is only logged; the intersections below still run on it.
            var newScale = dots.OK ? "OK" : "FAILED";

            Log.Info(String.Format("Fiducial scaling local surface fit {0} over {1} points", newScale, pointsToFit.Count));
            // Look for the intersection of the upper/lower portion of the fiducial with the surface defined by the points

            var up = dots.Intersect(camera.UV2Direction(fiducial.Edge1UV), pointcloud.ZBoundingBox, 0.00001, 50);

            // Each fiducial edge ray is cast onto the fitted surface, searching within the cloud's
            // Z bounding box.
            var down = dots.Intersect(camera.UV2Direction(fiducial.Edge2UV), pointcloud.ZBoundingBox, 0.00001, 50);

            // The scale is known diameter over measured distance. For example, 10 over a measured
            // 2.5 gives 4. Coincident hits give a division by zero, an infinite result, and no
            // warning.
            var newScaleFactor = (fiducialDiameter) / (down - up).Norm;

            if (Double.IsNaN(newScaleFactor))
            {
                Log.Warn("Fiducial scaling using a local surface has gone wrong");
            }

            return newScaleFactor;
        }
    }
}
