/*
 * Two-dimensional intersection and containment tests. Line–polygon crossings come from the
 * parameters polygon.Intersection returns, turned into points. Segment–segment crossings are
 * solved in single-precision PointF, and PointF.Empty stands for no crossing, which IsInBetween
 * tests for. The other tests check a point against the polygon's Min/Max box, against each polygon
 * edge, or against the line through two points, with DoubleUtility.NearlyEqual supplying the
 * tolerance.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Galtetec.Geometry
{
    public static class IntersectionUtility
    {
		public static List<vector> GetLineIntersections(polygon polygon, line line)
        {
            var intersectionVectors = new List<vector>();
            var intersections = polygon.Intersection(line); // Array of values count  0, 1, or 2
            if (intersections == null || !intersections.Any())            
                return intersectionVectors;

            foreach (var intersection in intersections)
            {
                // Each parameter t maps to point + t·ray, and a point equal to one already
                // collected is not added again.
                var pt = line.point + (intersection * line.ray);
                if (!intersectionVectors.Contains(pt))
                {
                    intersectionVectors.Add(pt);
                }
            }

            return intersectionVectors;
        }

		public static PointF FindLineIntersection(PointF start1, PointF end1, PointF start2, PointF end2)
		{
			// The denominator is the 2D cross product of the two direction vectors, so zero means
			// the segments are parallel, collinear, or one has zero length.
			float denominator = ((end1.X - start1.X) * (end2.Y - start2.Y)) 
				- ((end1.Y - start1.Y) * (end2.X - start2.X));

			//AB & CD are parallel 
			if (denominator == 0)
				return PointF.Empty;

			float numerator = ((start1.Y - start2.Y) * (end2.X - start2.X)) 
				- ((start1.X - start2.X) * (end2.Y - start2.Y));

			// r and s are the crossing's parameters along the first and second segment, and both
			// must lie in [0,1]. Example: (0,0)-(2,0) against (1,-1)-(1,1) gives denominator 4 and
			// numerators 2 and 2, so r = s = 0.5 and the point is (1,0).
			float r = numerator / denominator;

			float numerator2 = ((start1.Y - start2.Y) * (end1.X - start1.X)) 
				- ((start1.X - start2.X) * (end1.Y - start1.Y));

			float s = numerator2 / denominator;

			if ((r < 0 || r > 1) || (s < 0 || s > 1))
				return PointF.Empty;

			// Find intersection point
			PointF result = new PointF();
			result.X = start1.X + (r * (end1.X - start1.X));
			result.Y = start1.Y + (r * (end1.Y - start1.Y));

			return result;
		}

		public static PointF GetIntersectingPoint(vector lineFrom, vector lineTo, vector intersectFrom, vector intersectionTo)
		{
			// Coordinates are narrowed from double to float, so this test is only as precise as
			// single precision.
			PointF AB_Start = new PointF(System.Convert.ToSingle(lineFrom.x), System.Convert.ToSingle(lineFrom.y));
			PointF AB_End = new PointF(System.Convert.ToSingle(lineTo.x), System.Convert.ToSingle(lineTo.y));
			PointF CD_Start = new PointF(System.Convert.ToSingle(intersectFrom.x), System.Convert.ToSingle(intersectFrom.y));
			PointF CD_End = new PointF(System.Convert.ToSingle(intersectionTo.x), System.Convert.ToSingle(intersectionTo.y));

			return FindLineIntersection(AB_Start, AB_End, CD_Start, CD_End);
		}

		public static bool IsInBetween(vector lineFrom, vector lineTo, vector intersectFrom, vector intersectionTo)
		{
			PointF point = GetIntersectingPoint(lineFrom, lineTo, intersectFrom, intersectionTo);

			// PointF.Empty is the value FindLineIntersection returns for parallel segments or a
			// crossing outside either segment.
			return (point != PointF.Empty);
		}
		
		public static bool InsideBoundingBox(vector vector, polygon polygon)
        {
            // Points on the box boundary count as inside, because OutsideBoundingBox uses strict
            // comparisons.
            return !OutsideBoundingBox(vector, polygon);
        }

		//https://www.sciencedirect.com/science/article/pii/B9780080504735500821
		public static bool OutsideBoundingBox(vector vector, polygon polygon)
        {
            // Only x and y are compared against the polygon's Min and Max corners; z is ignored.
            if (vector.x < polygon.Min.x || vector.y < polygon.Min.y ||
                vector.x > polygon.Max.x || vector.y > polygon.Max.y)
            {
                return true;
            }
            return false;
        }

		//https://stackoverflow.com/questions/11716268/point-in-polygon-algorithm-c
		public static bool OnPolygonEdges(vector vector, polygon polygon)
        {
            var edges = polygon.Vertex;

            // A closed vertex list repeats its first vertex at the end. That copy is dropped
            // because the loop below adds the closing edge from the last vertex back to the first
            // itself.
            if ((polygon.Vertex[0].x == polygon.Vertex[polygon.Vertex.Count - 1].x) &&
                (polygon.Vertex[0].y == polygon.Vertex[polygon.Vertex.Count - 1].y))
            {
                edges = polygon.Vertex.Take(polygon.Vertex.Count - 1).ToList();
            }

            // Check the vector is On multiple lines. Logically the OR operator should be there
            var isOnTheline = false;
            // Every edge is tested with no early exit, and the result is true if any edge holds
            // the point.
            for (var i = 0; i < edges.Count; i++)
            {
                var p1 = edges[i];
                vector p2;
                if (i == edges.Count - 1)
                {
                    p2 = edges[0];
                }
                else
                {
                    p2 = edges[i + 1];
                }

                if (OnTheLineSegment(vector, p1, p2))
                    isOnTheline = true;
            }

            return isOnTheline;
        }




        //https://stackoverflow.com/questions/5424152/how-to-check-a-point-is-in-between-two-points
        /* CurrentPoint is a vector that is outside the <Point1,Point2> vector. 
		 * The function return true if the angle between <CurrentPoint, Point1> and <CurrentPoint,Point2> is 180 degree
		 * else return false. 
		 */
        public static bool OnTheLineSegment(vector currentPoint, vector point1, vector point2)
        {
            // A point lies on segment p1–p2 when the two distances through it add up to the
            // segment length, compared with a relative tolerance. Example with p1 (0,0) and p2
            // (4,0): (1,0) gives 1 + 3 = 4, true, while (1,1) gives about 1.41 + 3.16 = 4.58,
            // false.
            return DoubleUtility.NearlyEqual(VectorUtility.GetDistance(point1, currentPoint)
                                             + VectorUtility.GetDistance(currentPoint, point2)
                ,
                VectorUtility.GetDistance(point1, point2), 0.0000001f);
        }





        //https://math.stackexchange.com/questions/162728/how-to-determine-if-a-point-lies-on-a-2d-line-between-2-other-points
        /*     p2
               x
             p x 
             x   x
            x     x
           x       x
        p1  xxxxxxx   p
        CurrentPoint is a vector that is outside the <Point1,Point2> vector. 
        presumes differentpoints.
        */
        public static bool OnTheLine(vector currentPoint, vector point1, vector point2) 
        {
            double dxc = currentPoint.x - point1.x;
            double dyc = currentPoint.y - point1.y;
            double dxl = point2.x - point1.x;
            double dyl = point2.y - point1.y;
            // The cross product of p1→current and p1→p2 is zero when the three points are
            // collinear. Because it is compared with 0, NearlyEqual uses an absolute tolerance.
            // The test covers the whole infinite line: p1 (0,0), p2 (2,2) and current (5,5) give
            // 10 − 10 = 0, true.
            double cross = dxc * dyl - dyc * dxl;
            return DoubleUtility.NearlyEqual(cross, 0, 0.0000001f);
        }

        public static double Dot(vector a, vector b)
        {
            // Both vectors must have dimension 3 or both dimension 2, and any other pairing throws
            // ArgumentException.
            if (a.dim == 3 && b.dim == 3)
                return a.x * b.x + a.y * b.y + a.z * b.z;
            else if (a.dim == 2 && b.dim == 2)
                return a.x * b.x + a.y * b.y;
            else
                throw new System.ArgumentException("Vector arguments must be same dimension");
        }
    }
}
