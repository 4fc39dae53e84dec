// Stand-in for Loyc.Geometry.PointMath (Loyc is not served): the convex hull of a point set.
using System;
using System.Collections.Generic;
using System.Linq;
using Loyc.Collections;

namespace Loyc.Geometry
{
    public static class PointMath
    {
        /// <summary>Convex hull (Andrew's monotone chain), counter-clockwise, collinear points left out.</summary>
        public static IListSource<Point<double>> ComputeConvexHull(IEnumerable<Point<double>> points)
        {
            return new ListSource<Point<double>>(Hull(points.ToList(), p => p.X, p => p.Y));
        }

        public static IListSource<Point<int>> ComputeConvexHull(IEnumerable<Point<int>> points)
        {
            return new ListSource<Point<int>>(Hull(points.ToList(), p => p.X, p => p.Y));
        }

        private static List<TP> Hull<TP>(List<TP> pts, Func<TP, double> x, Func<TP, double> y)
        {
            var sorted = pts.OrderBy(x).ThenBy(y).ToList();
            // drop repeated points
            var distinct = new List<TP>(sorted.Count);
            foreach (var p in sorted)
                if (distinct.Count == 0 || x(distinct[distinct.Count - 1]) != x(p) || y(distinct[distinct.Count - 1]) != y(p))
                    distinct.Add(p);
            if (distinct.Count < 3)
                return distinct;

            Func<TP, TP, TP, double> cross = (o, a, b) => (x(a) - x(o)) * (y(b) - y(o)) - (y(a) - y(o)) * (x(b) - x(o));
            var hull = new List<TP>(2 * distinct.Count);
            foreach (var p in distinct)
            {
                while (hull.Count >= 2 && cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            int lower = hull.Count + 1;
            for (int i = distinct.Count - 2; i >= 0; i--)
            {
                var p = distinct[i];
                while (hull.Count >= lower && cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            hull.RemoveAt(hull.Count - 1);
            return hull;
        }
    }
}
