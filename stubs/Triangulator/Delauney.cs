// Stand-in for Triangulator.Delauney (Triangulator is not served): Delaunay triangulation of a point
// list (Bowyer-Watson); each triangle holds indices into that list.
using System;
using System.Collections.Generic;
using Triangulator.Geometry;

namespace Triangulator
{
    public static class Delauney
    {
        public static List<Triangle> Triangulate(List<Point> vertex)
        {
            int nv = vertex.Count;
            if (nv < 3)
                throw new ArgumentException("Need at least three vertices for triangulation");

            double xmin = vertex[0].X, xmax = xmin, ymin = vertex[0].Y, ymax = ymin;
            foreach (var p in vertex)
            {
                xmin = Math.Min(xmin, p.X);
                xmax = Math.Max(xmax, p.X);
                ymin = Math.Min(ymin, p.Y);
                ymax = Math.Max(ymax, p.Y);
            }
            double dmax = Math.Max(xmax - xmin, ymax - ymin);
            if (dmax == 0)
                dmax = 1;
            double xmid = (xmax + xmin) / 2, ymid = (ymax + ymin) / 2;

            // the super triangle's corners are appended after the real points
            var pts = new List<Point>(vertex)
            {
                new Point(xmid - 20 * dmax, ymid - dmax),
                new Point(xmid, ymid + 20 * dmax),
                new Point(xmid + 20 * dmax, ymid - dmax)
            };
            var triangles = new List<Triangle> { new Triangle(nv, nv + 1, nv + 2) };

            for (int i = 0; i < nv; i++)
            {
                var p = pts[i];
                var edges = new List<KeyValuePair<int, int>>();
                for (int j = triangles.Count - 1; j >= 0; j--)
                {
                    var t = triangles[j];
                    if (InCircumcircle(p, pts[t.p1], pts[t.p2], pts[t.p3]))
                    {
                        edges.Add(new KeyValuePair<int, int>(t.p1, t.p2));
                        edges.Add(new KeyValuePair<int, int>(t.p2, t.p3));
                        edges.Add(new KeyValuePair<int, int>(t.p3, t.p1));
                        triangles.RemoveAt(j);
                    }
                }

                // edges shared by two removed triangles are interior to the cavity and dropped
                var count = new Dictionary<long, int>();
                foreach (var e in edges)
                {
                    long key = EdgeKey(e.Key, e.Value);
                    count[key] = count.TryGetValue(key, out int c) ? c + 1 : 1;
                }
                foreach (var e in edges)
                    if (count[EdgeKey(e.Key, e.Value)] == 1)
                        triangles.Add(new Triangle(e.Key, e.Value, i));
            }

            triangles.RemoveAll(t => t.p1 >= nv || t.p2 >= nv || t.p3 >= nv);
            return triangles;
        }

        private static long EdgeKey(int a, int b)
        {
            return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
        }

        private static bool InCircumcircle(Point p, Point a, Point b, Point c)
        {
            double ax = a.X - p.X, ay = a.Y - p.Y;
            double bx = b.X - p.X, by = b.Y - p.Y;
            double cx = c.X - p.X, cy = c.Y - p.Y;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                       - (bx * bx + by * by) * (ax * cy - cx * ay)
                       + (cx * cx + cy * cy) * (ax * by - bx * ay);
            double orient = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
            return orient > 0 ? det > 0 : det < 0;
        }
    }
}
