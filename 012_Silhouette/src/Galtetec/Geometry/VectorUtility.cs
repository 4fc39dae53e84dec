using System.Collections.Generic;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Distances, comparisons and edges of vectors and vertex lists.
    /// </summary>
    public static class VectorUtility
    {
        private const double DefaultTolerance = 1.0000000116860974E-07;

        public static double GetDistance(vector a, vector b)
        {
            return (a - b).Norm;
        }

        /// <summary>True when every coordinate of a and b is nearly equal.</summary>
        public static bool AreVectorsNearlyEqual(vector a, vector b, double tolerance = DefaultTolerance)
        {
            if (a.Dim != b.Dim)
                return false;
            for (int i = 0; i < a.Dim; i++)
                if (!DoubleUtility.NearlyEqual(a[i], b[i], tolerance))
                    return false;
            return true;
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

        /// <summary>Length of the open path through the vectors in order.</summary>
        public static double CalculateDistance(List<vector> vectors)
        {
            double distance = 0;
            for (int i = 1; i < vectors.Count; i++)
                distance += GetDistance(vectors[i - 1], vectors[i]);
            return distance;
        }
    }
}
