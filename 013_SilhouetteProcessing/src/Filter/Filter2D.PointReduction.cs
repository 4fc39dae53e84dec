namespace Silhouette.Processing.Filter
{
    using Galtetec.Geometry;

    public static partial class Filter2D
    {
        /// <summary>
        /// Reduce the number of points in a boundary using the Ramer–Douglas–Peucker algorithm.  
        /// Uses the perpendicular distance to determine the locations to keep.
        /// Uses recursive function.
        /// 
        /// Reference: https://en.wikipedia.org/wiki/Ramer–Douglas–Peucker_algorithm
        /// </summary>
        /// <param name="points">The locations that represent the edge.</param>
        /// <param name="tolerance">distance from line threshold</param>
        /// <returns>Reduced number of points that can be used to connect the lines.</returns>
        public static System.Collections.Generic.List<PointI> PointReduction(System.Collections.Generic.List<PointI> points, double tolerance)
        {

            // There are no points to reduce 
            if (points == null || points.Count < 3)
            {
                // Lists of fewer than three points come back as the same instance, not a copy, so
                // a caller that edits the result also edits its input.
                return points;
            }
            //// If first and last are the same point stripe last.
            int firstPoint = 0;
            int lastPoint = points.Count - 1;

            System.Collections.Generic.List<int> pointIndexsToKeep = new System.Collections.Generic.List<int>();
            // Add the first and last as these will be kept.
            pointIndexsToKeep.Add(firstPoint);
            pointIndexsToKeep.Add(lastPoint);


            // Closed outlines repeat the start point at the end; stepping lastPoint back keeps the
            // base line from having zero length. Index Count-1 was already added, so the dropped
            // duplicate still appears in the result.
            while (lastPoint > firstPoint && points[firstPoint].Equals(points[lastPoint]))
            {
                lastPoint--;
            }

            // Indices are collected in recursion order, so they are sorted afterwards to restore
            // the order along the curve.
            DouglasPeuckerReduction(points, firstPoint, lastPoint, tolerance, ref pointIndexsToKeep);

            System.Collections.Generic.List<PointI> reducedSet = new System.Collections.Generic.List<PointI>();
            pointIndexsToKeep.Sort();
            foreach (int ind in pointIndexsToKeep)
            {
                reducedSet.Add(points[ind]);
            }

            return reducedSet;
        }

        /// <summary>
        /// Reduce the Count of points in a curve. recursive function.
        /// https://gis.stackexchange.com/a/17975
        /// </summary>
        /// <param name="points">The points that form the curve</param>
        /// <param name="firstPoint">first point in Count</param>
        /// <param name="lastPoint">end point of Count</param>
        /// <param name="tolerance">if distance is greater each intermediate point is considered importnat betwen first and last.</param>
        /// <param name="pointIndexsToKeep">Points that fall outside the perpendicular tolerance</param>
        private static void DouglasPeuckerReduction(System.Collections.Generic.List<PointI> points, int firstPoint, int lastPoint, double tolerance, ref System.Collections.Generic.List<int> pointIndexsToKeep)
        {
            double maxDistance = 0;
            int indexFarthest = 0;

            // The end index is excluded from the scan; it lies on the base line, so its distance
            // is zero anyway.
            for (int index = firstPoint; index < lastPoint; index++)
            {
                double distance = PerpendicularDistance(points[firstPoint], points[lastPoint], points[index]);

                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexFarthest = index;
                }
            }

            // A farthest index of 0 means no point beat zero distance, so the span is straight and
            // gets no new vertex.
            if (maxDistance > tolerance && indexFarthest != 0)
            {
                //Add the largest point that exceeds the tolerance
                pointIndexsToKeep.Add(indexFarthest);

                // Both halves share indexFarthest as an end point, and it has already been
                // recorded, so it is never added twice.
                DouglasPeuckerReduction(points, firstPoint, indexFarthest, tolerance, ref pointIndexsToKeep);
                DouglasPeuckerReduction(points, indexFarthest, lastPoint, tolerance, ref pointIndexsToKeep);
            }
        }

        /// <summary>
        /// http://www.vb-helper.com/howto_point_line_distance.html
        /// 
        /// This function uses areas to find the perpendicular distance from a point to a line.
        /// 
        /// The area of a triangle is 0.5 * base * height
        /// 
        /// Where the base is often the longest side of the triangle.So it follows that the height of the triangle is the distance between the base and the opposite vertex:
        /// If you know the area,say,and the base then you can find the distance betwen the vertex and the base, the height.
        /// 
        /// So the first thing we do is calculate the area of this triangle using the formula:
        /// 
        /// area = 0.5 * (p1x* p2y+ p2x* p3y+ p3x* p1y- p2x* p1y- p3x* p2y- p1x* p3y)
        ///   
        /// Then we need to find the length of a base, which given by:
        /// 
        /// base = Math.sqrt((p1x - p2x)^2 + (p1y - p2y)^2)
        /// 
        /// We know that area = 0.5 * base * height, so: 
        ///          height = area * 2 / base.
        /// </summary>
        private static double PerpendicularDistance(PointI end1, PointI end2, PointI p)
        {
            // This is half the absolute cross product. For ends (0,0) and (4,0) and p = (2,3), the
            // area is 6, the base is 4 and the height is 6/4*2 = 3.
            double area = System.Math.Abs(0.5 * (end1.X * end2.Y + end2.X * p.Y + p.X * end1.Y - end2.X * end1.Y - p.X * end2.Y - end1.X * p.Y));
            double bottom = System.Math.Sqrt(System.Math.Pow(end1.X - end2.X, 2) + System.Math.Pow(end1.Y - end2.Y, 2));
            // When the two ends coincide, bottom is 0 and the result is NaN or infinity instead of
            // an exception.
            double height = area / bottom * 2;

            return height;
        }

        /// <summary>
        /// Reduce the number of points in a boundary using the Ramer–Douglas–Peucker algorithm.  
        /// Uses the perpendicular distance to determine the locations to keep.
        /// Uses recursive function.
        /// 
        /// Reference: https://en.wikipedia.org/wiki/Ramer–Douglas–Peucker_algorithm
        /// </summary>
        /// <param name="points">The locations that represent the edge.</param>
        /// <param name="tolerance">distance from line threshold</param>
        /// <returns>Reduced number of points that can be used to connect the lines.</returns>
        public static System.Collections.Generic.List<vector> PointReduction(System.Collections.Generic.List<vector> points, double tolerance)
        {

            // There are no points to reduce 
            if (points == null || points.Count < 3)
            {
                return points;
            }
            //// If first and last are the same point stripe last.
            int firstPoint = 0;
            int lastPoint = points.Count - 1;

            System.Collections.Generic.List<int> pointIndexsToKeep = new System.Collections.Generic.List<int>();
            // Add the first and last as these will be kept.
            pointIndexsToKeep.Add(firstPoint);
            pointIndexsToKeep.Add(lastPoint);


            // Same reasoning as the PointI overload: trailing points equal to the first are
            // skipped so the base line has length.
            while (lastPoint > firstPoint && points[firstPoint].Equals(points[lastPoint]))
            {
                lastPoint--;
            }

            DouglasPeuckerReduction(points, firstPoint, lastPoint, tolerance, ref pointIndexsToKeep);

            System.Collections.Generic.List<vector> reducedSet = new System.Collections.Generic.List<vector>();
            pointIndexsToKeep.Sort();
            foreach (int ind in pointIndexsToKeep)
            {
                reducedSet.Add(points[ind]);
            }

            return reducedSet;
        }

        /// <summary>
        /// Reduce the Count of points in a curve. recursive function.
        /// https://gis.stackexchange.com/a/17975
        /// </summary>
        /// <param name="points">The points that form the curve</param>
        /// <param name="firstPoint">first point in Count</param>
        /// <param name="lastPoint">end point of Count</param>
        /// <param name="tolerance">if distance is greater each intermediate point is considered importnat betwen first and last.</param>
        /// <param name="pointIndexsToKeep">Points that fall outside the perpendicular tolerance</param>
        private static void DouglasPeuckerReduction(System.Collections.Generic.List<vector> points, int firstPoint, int lastPoint, double tolerance, ref System.Collections.Generic.List<int> pointIndexsToKeep)
        {
            double maxDistance = 0;
            int indexFarthest = 0;

            for (int index = firstPoint; index < lastPoint; index++)
            {
                double distance = PerpendicularDistance(points[firstPoint], points[lastPoint], points[index]);

                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexFarthest = index;
                }
            }

            // Zero is also the initial value of indexFarthest, so this checks whether any point
            // lay off the base line.
            if (maxDistance > tolerance && indexFarthest != 0)
            {
                //Add the largest point that exceeds the tolerance
                pointIndexsToKeep.Add(indexFarthest);

                DouglasPeuckerReduction(points, firstPoint, indexFarthest, tolerance, ref pointIndexsToKeep);
                DouglasPeuckerReduction(points, indexFarthest, lastPoint, tolerance, ref pointIndexsToKeep);
            }
        }

        /// <summary>
        /// http://www.vb-helper.com/howto_point_line_distance.html
        /// 
        /// This function uses areas to find the perpendicular distance from a point to a line.
        /// 
        /// The area of a triangle is 0.5 * base * height
        /// 
        /// Where the base is often the longest side of the triangle.So it follows that the height of the triangle is the distance between the base and the opposite vertex:
        /// If you know the area,say,and the base then you can find the distance betwen the vertex and the base, the height.
        /// 
        /// So the first thing we do is calculate the area of this triangle using the formula:
        /// 
        /// area = 0.5 * (p1x* p2y+ p2x* p3y+ p3x* p1y- p2x* p1y- p3x* p2y- p1x* p3y)
        ///   
        /// Then we need to find the length of a base, which given by:
        /// 
        /// base = Math.sqrt((p1x - p2x)^2 + (p1y - p2y)^2)
        /// 
        /// We know that area = 0.5 * base * height, so: 
        ///          height = area * 2 / base.
        /// </summary>
        public static double PerpendicularDistance(vector end1, vector end2, vector p)
        {
            // Same area-over-base height as the PointI overload, computed on doubles, so
            // fractional coordinates are not rounded.
            double area = System.Math.Abs(0.5 * (end1.x * end2.y + end2.x * p.y + p.x * end1.y - end2.x * end1.y - p.x * end2.y - end1.x * p.y));
            double bottom = System.Math.Sqrt(System.Math.Pow(end1.x - end2.x, 2) + System.Math.Pow(end1.y - end2.y, 2));
            double height = area / bottom * 2;

            return height;
        }

    
    }
}
