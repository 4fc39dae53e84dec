using System;
using System.Collections.Generic;
using System.Drawing;
using Galtetec.Geometry;
using Silhouette.Processing.Camera;
using Silhouette.Processing.SurfaceModelling;

namespace Silhouette.Processing.DepthProcessing
{
    /// <summary>
    /// Extension helpers that classify pointcloud points against a 2D outline in image location
    /// space, and pull out subsets by that classification.
    /// </summary>
    public static class DepthProcessing
    {
        /// <summary>
        /// Partition the pointcloud into whether each point is on, inside or outside the surface, as defined by its
        /// intersection with a 2D outline
        /// </summary>
        /// <param name="fullPointcloud">The original pointcloud</param>
        /// <param name="camera">The camera to which this pointcloud refers</param>
        /// <param name="outline">The polygonal outline captured from the 2D view</param>
        /// <param name="outsideKeepRadius">The distance limit interior to which we will NOT ignore points outside the outline.</param>
        /// <param name="maxOutsidePoints">The maximum number of points to be classified outside (after applying the outside keep radius).</param>
        /// <returns></returns>
        public static PartitionResult[] Partition(this Pointcloud fullPointcloud, CameraParameters camera, IEnumerable<PointF> outline, double? outsideKeepRadius = null, int? maxOutsidePoints = null)
        {
            // A null cloud, a negative keep radius or a negative outside cap each give null rather
            // than an array, so callers must check for null.
            if (fullPointcloud == null) return null;
            if (outsideKeepRadius is double && outsideKeepRadius < 0) return null;
            if (maxOutsidePoints is int && maxOutsidePoints < 0) return null;

            // Build the outline
            var outlineVectors = new List<vector>();
            // Outline points must already be in image location coordinates, the same space
            // CameraXYZ2Loc returns.
            foreach (var pt in outline) outlineVectors.Add(new vector(pt.X, pt.Y));
            var outlinePolygon = new polygon(outlineVectors);

            var indices_inside = new List<int>();
            var indices_surface = new List<int>();
            var indices_outside = new List<int>();
            List<Tuple<int, double>> candidateOutside = new List<Tuple<int, double>>();
            for (var i = 0; i < fullPointcloud.Count; i++)
            {
                // Points are projected with CameraXYZ2Loc, which applies no extrinsics, so the
                // cloud must already be in camera coordinates.
                vector loc = camera.CameraXYZ2Loc(fullPointcloud.PointsWithError[i].Item1);

                // Find out where the ray through the silhouette intersects the surface
                int intersections = outlinePolygon.Intersection(loc);
                // A positive result counts as inside, zero as on the outline, and anything
                // negative falls through as outside.
                if (intersections > 0) { indices_inside.Add(i); continue; }
                if (intersections == 0) { indices_surface.Add(i); continue; }

                // If we don't have anything interesting to do with 'outside' points we can stop processing here
                if (outsideKeepRadius == null && maxOutsidePoints == null)
                {
                    // With neither filter set, every outside point is kept, and no distance is
                    // worked out for it.
                    indices_outside.Add(i);
                    continue;
                }

                // Find the closest distance of each outside point to the polygon
                double nearestDistance = Double.MaxValue;
                foreach (line e in outlinePolygon.Edge)
                {
                    // u is the projection parameter of loc along the edge, with 0 at e.point and 1
                    // at e.point + e.ray; values outside 0..1 clamp to the nearer endpoint.
                    double u = (loc & e);
                    double dist;
                    if (u < 0)
                    {
                        dist = (loc - e.point).NormSqr;
                    }
                    else if (u > 1)
                    {
                        dist = (loc - (e.point + e.ray)).NormSqr;
                    }
                    else
                    {
                        dist = (e.Eval(u) - loc).NormSqr;
                    }
                    // Distances stay squared, so the keep radius is squared before it is compared.
                    nearestDistance = Math.Min(nearestDistance, dist);
                }
                candidateOutside.Add(new Tuple<int, double>(i, nearestDistance));
            }

            if (outsideKeepRadius != null || maxOutsidePoints != null)
            {
                // Sorting is done only when a cap is set, so the first n candidates are the ones
                // nearest the outline. With only a radius set, the order is unchanged and every
                // candidate is tested.
                if (maxOutsidePoints != null) candidateOutside.Sort((a, b) => a.Item2.CompareTo(b.Item2));
                // A cap larger than the candidate count is clamped. A cap of 0 keeps no outside
                // points.
                int n = Math.Min(maxOutsidePoints ?? candidateOutside.Count, candidateOutside.Count);
                for (int k = 0; k < n; k++)
                {
                    if (outsideKeepRadius != null)
                    {
                        // The radius test is applied after the cap. With radius 2 and cap 5, at
                        // most 5 points are kept, and only those within squared distance 4.
                        if (candidateOutside[k].Item2 <= outsideKeepRadius * outsideKeepRadius) indices_outside.Add(candidateOutside[k].Item1);
                    }
                    else
                    {
                        indices_outside.Add(candidateOutside[k].Item1);
                    }
                }
            }

            // Outside points dropped by the radius or the cap stay at the default value, unknown.
            var isOn = new PartitionResult[fullPointcloud.Count];
            foreach (int i in indices_outside) isOn[i] = PartitionResult.outside;
            foreach (int i in indices_surface) isOn[i] = PartitionResult.on;
            // Inside is written last, but each index lands in only one list, so the order does not
            // change any result.
            foreach (int i in indices_inside) isOn[i] = PartitionResult.inside;
            return isOn;
        }

        /// <summary>
        /// unknown must stay 0, since it is the default for points never assigned a class.
        /// </summary>
        public enum PartitionResult
        {
            unknown = 0,
            inside = 1,
            on = 2,
            outside = 3,
        };

        /// <summary>
        /// Extract just some portion of a pointcloud identified by a PartitionResult mask vector
        /// </summary>
        /// <param name="pointcloud"></param>
        /// <param name="classification">An array the same size as the pointcloud</param>
        /// <param name="subset"></param>
        /// <returns></returns>
        public static Pointcloud ExtractPoints(this Pointcloud pointcloud, PartitionResult[] classification, PartitionResult subset)
        {
            var list = new List<vector>();
            for (var i = 0; i < pointcloud.Count; i++)
            {
                // classification must be at least as long as the cloud, or indexing throws.
                if (classification[i] == subset) list.Add(pointcloud.PointsWithError[i].Item1);
            }
            // The extracted cloud carries no error data; only the point positions are copied.
            return new Pointcloud(list, null, false);
        }



    }
}
