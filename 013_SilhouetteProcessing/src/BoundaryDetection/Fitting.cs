/*
 * Builds point outlines in two ways. The first is a convex hull of the locations that
 * Filter2D.ExtractLocations returns for a given value in an image matrix. The second is a
 * resampler that adds points along a polygon so neighbours lie roughly a set distance apart. The
 * ConvexHull overloads chain from image, to location list, to hull vertices rounded to integer
 * points, and the first overload also resamples the hull as a closed loop.
 */
using DotNetMatrix;
using MIConvexHull;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;

namespace Silhouette.Processing.BoundaryDetection {
    public static class Fitting {
        
        public static List<PointI> ConvexHull(GeneralMatrix inputImage, double value, double resampleDistance) {
            var hullLocs = ConvexHull(inputImage, value);
            return ResamplePoints(hullLocs, resampleDistance, true);
        }

        public static List<PointI> ConvexHull(GeneralMatrix inputImage, double value) {
            List<double[]> locs = Processing.Filter.Filter2D.ExtractLocations(inputImage, value);
            return ConvexHull(locs);
        }

        public static List<PointI> ConvexHull(List<double[]> locs) {
            var hull = MIConvexHull.ConvexHull.Create(locs, 1e-10);

            List<PointI> vectors = new List<PointI>();

            foreach (var point in hull.Points) {
                // Convert.ToInt32 rounds to the nearest integer with halves going to the even one,
                // so 2.5 becomes 2 and 3.5 becomes 4.
                var vec = new PointI(Convert.ToInt32(point.Position[0]), Convert.ToInt32(point.Position[1]));
                vectors.Add(vec);
            }

            return vectors;
        }

        /// <summary>
        /// Walks each segment from point i to point i+1, wrapping to the first point when closed.
        /// It outputs the segment's start point, plus evenly spaced interior points when the
        /// segment is longer than pairDistance. When closed is false the wrap-around segment is
        /// skipped and the last input point is appended at the end instead. An empty closed list
        /// returns an empty list.
        /// </summary>
        public static List<PointI> ResamplePoints(List<PointI> locs, double pairDistance, bool closed = true) {
            List<PointI> resampledPoints = new List<PointI>();
            // Resample the outline
            int n = locs.Count;
            if (!closed) {
                // only push the first point
                n = locs.Count - 1;
            }

            for (int i = 0; i < n; i++) {
                // Get two points
                var firstPointIndex = i;
                var secondPointIndex = (i + 1) % locs.Count;

                var firstPoint = locs[firstPointIndex];
                var secondPoint = locs[secondPointIndex];

                resampledPoints.Add(new PointI(firstPoint.X, firstPoint.Y));

                // Determine deltas
                var diffX = (double)secondPoint.X - (double)firstPoint.X;
                var diffY = (double)secondPoint.Y - (double)firstPoint.Y;

                // Use euclid distance to get length
                var pairLength = Math.Sqrt(Math.Pow(diffX, 2) + Math.Pow(diffY, 2));

                // Add point mid way along line
                if (pairLength > pairDistance) {
                    // Splitting a segment into ceil(length / pairDistance) parts keeps each gap at
                    // most pairDistance before rounding. For example, (0,0) to (5,0) with
                    // pairDistance 2 gives 3 parts and adds (2,0) and (3,0), from 1.67 and 3.33.
                    var increments = Convert.ToInt32(Math.Ceiling(pairLength / pairDistance));

                    for (int j = 1; j < increments; j++) {
                        var point = new PointI((Convert.ToInt32(Math.Round(firstPoint.X + (diffX * j / increments)))),
                            (Convert.ToInt32(Math.Round(firstPoint.Y + (diffY * j / increments)))));

                        // On short steps rounding can put an interpolated point on the same pixel
                        // as the one before, so such a repeat is dropped.
                        var lastPoint = resampledPoints.Last();
                        if (!(point.X == lastPoint.X) || !(point.Y == lastPoint.Y)) {
                            resampledPoints.Add(point);
                        }
                    }
                }
            }

            // Wrap up open loop, add 
            if (!closed) {
                // locs[n] is the last input point; an open list of one point reaches this step
                // with nothing output and returns just that point.
                var lastPoint = new PointI((locs[n].X), (locs[n].Y));
                if (resampledPoints.Count == 0) {
                    resampledPoints.Add(lastPoint);
                } else {
                    var resampledLastPoint = resampledPoints[resampledPoints.Count - 1];
                    if (!(lastPoint.X == resampledLastPoint.X) || !(lastPoint.Y == resampledLastPoint.Y)) {
                        resampledPoints.Add(lastPoint);
                    }
                }
            }

            return resampledPoints;
        }

        /// <summary>
        /// Writes one X,Y line per point, creating or overwriting the file.
        /// </summary>
        private static void SaveList(string filename, List<PointI> points) {
            using (var writer = new StreamWriter(filename)) {
                foreach (var origVec in points) {
                    writer.WriteLine("{0},{1}", origVec.X, origVec.Y);
                }
            }
            return;
        }

    }
}
