// Stand-in for MIConvexHull's ConvexHull: the convex hull of 2D points (x = Position[0],
// y = Position[1]), its vertices in order around the hull.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public static class ConvexHull
    {
        /// <summary>
        /// Monotone chain hull. Points closer than tolerance to the line through their neighbours
        /// are not hull vertices.
        /// </summary>
        public static ConvexHull<DefaultVertex> Create(IList<double[]> data, double tolerance)
        {
            var sorted = data.Distinct(new PositionComparer())
                .OrderBy(p => p[0]).ThenBy(p => p[1]).ToList();

            var hull = new List<double[]>();
            if (sorted.Count < 3)
            {
                hull.AddRange(sorted);
            }
            else
            {
                // lower chain left to right, then upper chain right to left
                for (int pass = 0; pass < 2; pass++)
                {
                    int start = hull.Count;
                    foreach (var p in pass == 0 ? sorted : Enumerable.Reverse(sorted))
                    {
                        while (hull.Count >= start + 2 && !TurnsLeft(hull[hull.Count - 2], hull[hull.Count - 1], p, tolerance))
                        {
                            hull.RemoveAt(hull.Count - 1);
                        }
                        hull.Add(p);
                    }
                    // the last point of each chain starts the other one
                    hull.RemoveAt(hull.Count - 1);
                }
            }

            return new ConvexHull<DefaultVertex>(hull.Select(p => new DefaultVertex { Position = p }).ToList());
        }

        private static bool TurnsLeft(double[] a, double[] b, double[] c, double tolerance)
        {
            double cross = (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
            double length = Math.Sqrt((c[0] - a[0]) * (c[0] - a[0]) + (c[1] - a[1]) * (c[1] - a[1]));
            // cross / length is the distance of b from the line a-c
            return cross > tolerance * length;
        }

        private class PositionComparer : IEqualityComparer<double[]>
        {
            public bool Equals(double[] a, double[] b) => a[0] == b[0] && a[1] == b[1];

            public int GetHashCode(double[] p) => p[0].GetHashCode() ^ (p[1].GetHashCode() * 31);
        }
    }

    public class ConvexHull<TVertex>
    {
        internal ConvexHull(IEnumerable<TVertex> points)
        {
            Points = points;
        }

        public IEnumerable<TVertex> Points { get; }
    }
}
