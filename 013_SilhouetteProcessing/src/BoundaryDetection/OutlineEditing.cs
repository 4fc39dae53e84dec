/*
 * Edits closed outlines of integer points, with indices wrapping from the last point back to the
 * first. MergeSegment snaps a segment's two ends to their nearest outline points using
 * IndexOfClosestPoint. It measures both ways round the outline between those points with
 * IntegrateOutline, and splices the segment in place of the shorter way. RemoveSelfIntersections,
 * in both its PointI and vector forms, repeatedly splits the outline at its first
 * self-intersection and keeps one piece. It stops once an iteration leaves the point count
 * unchanged.
 */
using Galtetec.Geometry;
using Silhouette.Processing.BoundaryDetection.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Processing.BoundaryDetection
{
    public static class OutlineEditing
    {
        /// <summary>
        /// Shared by both RemoveSelfIntersections overloads for their per-iteration debug messages.
        /// </summary>
        private static readonly ILog Logger = LogProvider.For<DFU>();

        /// <summary>
        /// The segment must be non-empty, since First and Last throw on an empty list. It may be
        /// reversed in place, so the caller's list can change.
        /// </summary>
        public static List<PointI> MergeSegment(List<PointI> outline, List<PointI> segment)
        {
            var segmentStart = segment.First();
            var segmentEnd = segment.Last();

            var segmentStartOutlineIdx = IndexOfClosestPoint(outline, segmentStart);
            var segmentEndOutlineIdx = IndexOfClosestPoint(outline, segmentEnd);

            // integrate outline from start idx to end idx and the other direction from end idx back to start idx
            var dist1 = IntegrateOutline(outline, segmentStartOutlineIdx, segmentEndOutlineIdx, false);
            // dist1 walks forward from the start index to the end index, and dist2 walks backward.
            // When both indices are equal, dist1 is the full perimeter and dist2 is 0.
            var dist2 = IntegrateOutline(outline, segmentStartOutlineIdx, segmentEndOutlineIdx, true);

            var mergedOutline = new List<PointI>();

            // When the backward way is shorter, the segment is reversed and the indices swapped.
            // The forward arc from the new start to the new end is then the old backward arc, so
            // the shorter arc is always the one replaced.
            if (dist2 < dist1)
            {
                segment.Reverse();

                var tmp = segmentStartOutlineIdx;
                segmentStartOutlineIdx = segmentEndOutlineIdx;
                segmentEndOutlineIdx = tmp;
            }

            // The replaced arc does not cross index 0. Points before the start index and after the
            // end index are kept around the segment.
            if (segmentEndOutlineIdx >= segmentStartOutlineIdx)
            {
                mergedOutline.AddRange(outline.GetRange(0, segmentStartOutlineIdx));
                mergedOutline.AddRange(segment);
                mergedOutline.AddRange(outline.GetRange(segmentEndOutlineIdx + 1, outline.Count - segmentEndOutlineIdx - 1));
            }
            else
            {
                // The replaced arc wraps past the list end, so only the middle run is kept. For
                // example, with 10 points, start 8 and end 2, indices 2 to 7 are kept and the
                // segment follows them. The merged outline therefore begins at a different point
                // from the input.
                mergedOutline.AddRange(outline.GetRange(segmentEndOutlineIdx, segmentStartOutlineIdx - segmentEndOutlineIdx));
                mergedOutline.AddRange(segment);
            }

            // remove duplicate points
            if (mergedOutline.Count > 1)
            {
                // Walking backward keeps RemoveAt from shifting points not yet visited. The next
                // index wraps, so a last point equal to the first is removed too.
                for (var i = mergedOutline.Count - 1; i >= 0; i--)
                {
                    var next = (i + 1) % mergedOutline.Count;
                    var distance = mergedOutline[i].DistanceTo(mergedOutline[next]);

                    // Only exactly coincident points are treated as duplicates.
                    if (distance == 0)
                    {
                        mergedOutline.RemoveAt(i);
                    }
                }
            }

            return mergedOutline;
        }

        /// <summary>
        /// Make outline non-self-intersecting
        /// Method:
        /// 1. identify the location of self-intersection between outline segments
        /// 2. exclude outline points inside self-intersecting loop at self-intersection location
        /// 3. remove outline points from smaller self-intersecting loops
        /// </summary>
        /// <returns></returns>
        public static List<PointI> RemoveSelfIntersections(List<PointI> outline)
        {
            int numPrior;
            int iterations = 0;
            // The starting count is kept only for the final debug message.
            var pointsCount = outline.Count;

            do
            {
                numPrior = outline.Count;
                // The polygon is rebuilt on each pass because the outline may have been replaced
                // in the previous one.
                var poly = PolygonHelpers.PolygonPointI(outline);

                var idxs = poly.FirstSelfIntersectionIndexes;

                if (idxs != null)
                {
                    iterations++;

                    var outline1 = new List<PointI>();
                    var outline2 = new List<PointI>();

                    // outline1 takes indices up to the lower intersection index and from the
                    // higher one onward. outline2 takes the loop strictly between them. For
                    // example, with 10 points and indexes (3, 7), outline1 is 0,1,2,3,7,8,9 and
                    // outline2 is 4,5,6.
                    for (var i = 0; i < outline.Count; i++)
                    {
                        if (i <= Math.Min(idxs.Item1, idxs.Item2))
                            outline1.Add(outline[i]);
                        else if (i < Math.Max(idxs.Item1, idxs.Item2))
                            outline2.Add(outline[i]);
                        else
                            outline1.Add(outline[i]);
                    }

                    // A piece under 3 points has no area to compare, so the piece with more points
                    // is kept. On equal counts, outline2 wins.
                    if (outline1.Count < 3 | outline2.Count < 3)
                    {
                        outline = outline1.Count > outline2.Count ? outline1 : outline2;
                    }
                    else
                    {
                        // keep the one with the larger area
                        var poly1 = PolygonHelpers.PolygonPointI(outline1);
                        var poly2 = PolygonHelpers.PolygonPointI(outline2);
                        // On equal areas outline2 is kept.
                        outline = poly1.Area > poly2.Area ? outline1 : outline2;
                    }

                    Logger.DebugFormat("Outline self-intersection removal, iteration {0}, {1} points removed, {2} points remain",
                        iterations, numPrior - outline.Count, outline.Count);
                }
                else
                {
                    Logger.DebugFormat("Outline has no self-intersection, {0} removal iterations applied, {1} points remain of {2}",
                        iterations, outline.Count, pointsCount);
                }

                // repeat until no further self-intersections can be detected
            } while (outline.Count < numPrior);

            return outline;
        }

        /// <summary>
        /// Make outline non-self-intersecting
        /// Method:
        /// 1. identify the location of self-intersection between outline segments
        /// 2. exclude outline points inside self-intersecting loop at self-intersection location
        /// 3. remove outline points from smaller self-intersecting loops
        /// </summary>
        /// <returns></returns>
        public static List<vector> RemoveSelfIntersections(List<vector> outline)
        {
            int numPrior;
            int iterations = 0;
            var pointsCount = outline.Count;

            do
            {
                numPrior = outline.Count;
                // Same split-and-keep loop as the PointI overload, except the vectors go straight
                // into the polygon without conversion.
                var poly = new polygon(outline);

                var idxs = poly.FirstSelfIntersectionIndexes;

                if (idxs != null)
                {
                    iterations++;

                    var outline1 = new List<vector>();
                    var outline2 = new List<vector>();

                    for (var i = 0; i < outline.Count; i++)
                    {
                        if (i <= Math.Min(idxs.Item1, idxs.Item2))
                            outline1.Add(outline[i]);
                        else if (i < Math.Max(idxs.Item1, idxs.Item2))
                            outline2.Add(outline[i]);
                        else
                            outline1.Add(outline[i]);
                    }

                    if (outline1.Count < 3 | outline2.Count < 3)
                    {
                        outline = outline1.Count > outline2.Count ? outline1 : outline2;
                    }
                    else
                    {
                        // keep the one with the larger area
                        var poly1 = new polygon(outline1);
                        var poly2 = new polygon(outline2);
                        outline = poly1.Area > poly2.Area ? outline1 : outline2;
                    }

                    Logger.DebugFormat("Outline self-intersection removal, iteration {0}, {1} points removed, {2} points remain",
                        iterations, numPrior - outline.Count, outline.Count);
                }
                else
                {
                    Logger.DebugFormat("Outline has no self-intersection, {0} removal iterations applied, {1} points remain of {2}",
                        iterations, outline.Count, pointsCount);
                }

                // repeat until no further self-intersections can be detected
            } while (outline.Count < numPrior);

            return outline;
        }

        /// <summary>
        /// Returns -1 for an empty outline. Squared distances give the same ordering without a
        /// square root, and the strict comparison keeps the lowest index on ties.
        /// </summary>
        private static int IndexOfClosestPoint(List<PointI> outline, PointI point)
        {
            // determine the nearest point on the outline
            // just exhaustively search for the closest point (prevents the case that neither point is within a certain radius from their nearest outline point)
            var minDist = Double.MaxValue;
            var minIdx = -1;
            for (var i = 0; i < outline.Count; i++)
            {
                var dist = Math.Pow(outline[i].X - point.X, 2) + Math.Pow(outline[i].Y - point.Y, 2);
                if (dist < minDist)
                {
                    minDist = dist;
                    minIdx = i;
                }
            }

            return minIdx;
        }

        /// <summary>
        /// Sums Euclidean edge lengths one step at a time from startIdx until endIdx is reached,
        /// stepping forward or backward and wrapping at the list ends.
        /// </summary>
        private static double IntegrateOutline(List<PointI> outline, int startIdx, int endIdx, bool reverseDirection)
        {
            // Without this, a backward walk with equal indices would go all the way round. A
            // forward walk with equal indices still returns the full perimeter.
            if (startIdx == endIdx & reverseDirection)
                return 0;

            double distance = 0;
            var currentIdx = startIdx;
            var done = false;

            while (!done)
            {
                // Adding Count keeps the value non-negative before the modulo. For example, with 5
                // points, stepping back from 0 gives (0 - 1 + 5) % 5 = 4.
                var nextIdx = (currentIdx + (reverseDirection ? -1 : 1) + outline.Count) % outline.Count;

                distance += Math.Sqrt(Math.Pow(outline[nextIdx].X - outline[currentIdx].X, 2) + Math.Pow(outline[nextIdx].Y - outline[currentIdx].Y, 2));

                if (nextIdx == endIdx)
                    done = true;

                currentIdx = nextIdx;
            }

            return distance;
        }
    }
}
