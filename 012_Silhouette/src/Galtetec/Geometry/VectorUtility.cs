using System;
using System.Collections.Generic;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Distances, comparisons and edges of polygon vertices. Like the polygon tests, distances and
    /// comparisons look at x and y only.
    /// </summary>
    public static class VectorUtility
    {
        private const double DefaultTolerance = 1.0000000116860974E-07;

        /// <summary>Distance in the x-y plane.</summary>
        public static double GetDistance(vector a, vector b)
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>True when x and y of a and b are nearly equal.</summary>
        public static bool AreVectorsNearlyEqual(vector a, vector b, double tolerance = DefaultTolerance)
        {
            return DoubleUtility.NearlyEqual(a.x, b.x, tolerance) && DoubleUtility.NearlyEqual(a.y, b.y, tolerance);
        }

        public static vector GenerateMidVector(vector a, vector b)
        {
            return (a + b) / 2.0;
        }

        /// <summary>The closed outline's edges: vertex i to vertex i + 1, the last back to the first.</summary>
        public static List<line> GetLines(List<vector> vertices)
        {
            var lines = new List<line>(vertices.Count);
            for (int i = 0; i < vertices.Count; i++)
            {
                var start = vertices[i];
                var end = vertices[(i + 1) % vertices.Count];
                lines.Add(new line(start, end - start));
            }
            return lines;
        }

        /// <summary>Length of the open path through the vectors in order, in the x-y plane.</summary>
        public static double CalculateDistance(List<vector> vectors)
        {
            double distance = 0;
            for (int i = 1; i < vectors.Count; i++)
                distance += GetDistance(vectors[i - 1], vectors[i]);
            return distance;
        }
    }
}
