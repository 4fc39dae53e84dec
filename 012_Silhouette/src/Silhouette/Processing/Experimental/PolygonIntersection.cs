using System;
using System.Collections.Generic;
using Galtetec.Geometry;

namespace Silhouette.Processing.Experimental
{
	/// <summary>
	/// Tests containment by winding: the signed angles each edge subtends at the query point add up
	/// to about ±2π inside and about 0 outside.
	/// </summary>
	internal class PolygonIntersection
	{
		///  Given a sequence of points forming a closed polygon it determines
		///  whether a point is on or inside the polygon.
		///
		///  The polygon is given as a sequence of points where the same point
		///  must be first and last.
		///
		///  Returns true if the point is in or on the polygon, false if it is outside.
		///
		/// <param name="points">A sequence of points forming a closed polygon</param>
		/// <param name="vector">The query position.</param>
		/// <returns>
		///   <c>true</c> if [is point in or on polygon] [the specified points]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsVectorInOrOnPolygon(IReadOnlyList<vector> points, vector vector)
		{
			// first pos and last pos are *supposed* to be the same to close the polygon. We make this a fairly soft requirement
			// and if not we wrap around and the check below still works due to modular arith
			int sz = points.Count - 1;

			double x = vector.x;
			double y = vector.y;

			// compute initial angle for first and last points
			double angle = GetAngle(points[sz].x, points[sz].y, x, y, points[0].x, points[0].y);
			// When the first and last points coincide the wrap term above is 0, so a closed input
			// is not counted twice. An empty list gives sz = -1 and indexing throws.
			for (int i = 0; i < sz; i++)
			{
				angle = angle + GetAngle(points[i].x, points[i].y, x, y, points[i + 1].x, points[i + 1].y);
			}

			// Angles are summed in double; 1e-06 separates a near-zero total from a full turn.
			return Math.Abs(angle) > 1e-06;
		}

		private static double GetAngle(
			double ax,
			double ay,
			double bx,
			double by,
			double cx,
			double cy)
		{
			// Atan2 of cross over dot gives the signed angle from BA to BC in (-π, π]. Example:
			// a=(1,0), b=(0,0), c=(0,1) gives cross 1, dot 0, angle π/2.
			double dotAB = DotProduct(ax, ay, bx, by, cx, cy);
			double cpAB = CrossProductLength(ax, ay, bx, by, cx, cy);
			return Math.Atan2(cpAB, dotAB);
		}

		///  Computes the cross product AB x AC
		///
		/// <param name="ax">The ax.</param>
		/// <param name="ay">The ay.</param>
		/// <param name="bx">The bx.</param>
		/// <param name="by">The by.</param>
		/// <param name="cx">The cx.</param>
		/// <param name="cy">The cy.</param>
		/// <returns>the result of the cross product AxB using the notation before</returns>
		private static double CrossProductLength(
			double ax,
			double ay,
			double bx,
			double by,
			double cx,
			double cy)
		{
			// Get the vectors' coordinates.
			double bAx = ax - bx;
			// Both vectors start at B, so this is BA × BC.
			double bAy = ay - by;
			double bCx = cx - bx;
			double bCy = cy - by;

			// Calculate the Z coordinate of the cross product.
			return (bAx * bCy) - (bAy * bCx);
		}

		///  Computes the dot product AB · AC
		///
		/// <param name="ax">The ax.</param>
		/// <param name="ay">The ay.</param>
		/// <param name="bx">The bx.</param>
		/// <param name="by">The by.</param>
		/// <param name="cx">The cx.</param>
		/// <param name="cy">The cy.</param>
		/// <returns>the result of the dot product AB · AC with the notation above </returns>
		private static double DotProduct(
			double ax,
			double ay,
			double bx,
			double by,
			double cx,
			double cy)
		{
			// Get the vectors' coordinates.
			double bAx = ax - bx;
			// Both vectors start at B, so this is BA · BC.
			double bAy = ay - by;
			double bCx = cx - bx;
			double bCy = cy - by;

			// Calculate the dot product.
			return (bAx * bCx) + (bAy * bCy);
		}
	}
}
