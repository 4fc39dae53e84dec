using System.Linq;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Comparisons of two polygons' vertices.
    /// </summary>
    public static class PolygonUtility
    {
        private const double Tolerance = 1.0000000116860974E-07;

        /// <summary>True when every vertex of one polygon is (nearly) a vertex of the other.</summary>
        public static bool OnePolygonHasAllThePointsOfOther(polygon first, polygon second)
        {
            return Contains(first, second) || Contains(second, first);
        }

        private static bool Contains(polygon outer, polygon inner)
        {
            return inner.Vertex.All(v => outer.Vertex.Any(w => VectorUtility.AreVectorsNearlyEqual(v, w, Tolerance)));
        }
    }
}
