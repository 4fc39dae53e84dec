/*
 * Converts lists of PointF into the geometry library's vector type, keeping order and coordinates,
 * so boundary points can be passed to vector-based code.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Galtetec.Geometry;

namespace Silhouette.Processing
{
	public static class PointFExtensionMethods
	{
		/// <summary>
		/// Converts a list of PointF to a list of Vectors
		/// </summary>
		public static List<vector> ToVectorList(this List<PointF> points)
		{
			int count = points.Count;
			// The capacity is preset to the input count.
			List<vector> res = new List<vector>(count);
			for (int i = 0; i < count; i++) {
				res.Add(new vector(points[i].X, points[i].Y));
			}
			return res;
		}

		public static vector[] ToVectorArray(this List<PointF> points)
		{
			return points.ToVectorList().ToArray();
		}
	}
}
