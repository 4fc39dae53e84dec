using System;

namespace Galtetec.Geometry
{
    public struct plane
    {
        public vector normal;
        public double offset;

        public plane(plane a)
        {
            normal = a.normal;
            offset = a.offset;
        }
        public plane(vector normal, double offset)
        {
            if (normal.Dim != 3)
                throw new ArgumentException("Plane type only supported in 3-D");
            this.normal = normal;
            this.offset = offset;
        }
        /// <summary>
        /// Create a plane from three vertices, a plane is a normal and an offset
        /// </summary>
        /// <param name="a">point on the plane</param>
        /// <param name="b">point on the plane</param>
        /// <param name="c">point on the plane</param>
        public plane(vector a, vector b, vector c)
        {
            if (a.Dim != 3 || b.Dim != 3 || c.Dim != 3)
                throw new ArgumentException("Plane type only supported in 3-D");

            // P = N*x + d = 0
            this.normal = vector.Cross((b - a), (c - a));
            // The normal is not normalised: its length is twice the triangle area, and the offset
            // scales with it.
            offset = -vector.Dot(this.normal, a);
        }
        /// <summary>
        /// Create a plane from the normal vector and a point which lies on the plane
        /// </summary>
        /// <param name="normal">Norm vector of plane</param>
        /// <param name="point">a point on the plane the origin of plane</param>
        public plane(vector normal, vector point)
        {
            if (normal.Dim != 3 || point.Dim != 3)
                throw new ArgumentException("Plane type only supported in 3-D");
            this.normal = normal;
            this.offset = -vector.Dot(this.normal, point);
        }
        public int Dim
        {
            get { return normal.Dim; }
        }
        /// <summary>
        /// Normalise a plane to unit normal
        /// </summary>
        public plane Normalize
        {
            // A zero normal produces NaN or infinite components here.
            get
            {
                double norm = normal.Norm;
                return new plane(normal / norm, offset / norm);
            }
        }
        /// <summary>
        /// Find closest point on a plane to a given point in 3-D
        /// </summary>
        /// <param name="a">Plane</param>
        /// <param name="b">Point</param>
        /// <returns>Returns closet point on plane to b</returns>
        public static vector operator &(plane a, vector b)
        {
            if (b.Dim != 3)
                throw new ArgumentException("point must be 3-D, same as plane");

            double v = (vector.Dot(a.normal, b) + a.offset) / a.normal.NormSqr;
            return b - v * a.normal;
        }
        /// <summary>
        /// Find closest point on a plane to a given point in 3-D
        /// </summary>
        /// <param name="a">Point</param>
        /// <param name="b">Plane</param>
        /// <returns>Returns closet point on plane to a</returns>
        public static vector operator &(vector b, plane a)
        {
            return a & b;
        }
        /// <summary>
        /// Find the intersection point of a 3-D line and a plane
        /// </summary>
        /// <param name="a">Plane</param>
        /// <param name="b">Line</param>
        /// <returns>point of intersection</returns>
        public static vector operator &(plane a, line b)
        {
            if (b.Dim != 3)
                throw new ArgumentException("line must be 3-D, same as plane");

            // Exactly zero only; a nearly parallel line returns a far-away point.
            double mul = vector.Dot(a.normal, b.ray);
            if (mul == 0.0)
                throw new ArithmeticException("plane and line parallel -- no intersection");

            double dist = vector.Dot(a.normal, b.point) + a.offset;
            return b.Eval(-dist / mul);
        }
        /// <summary>
        /// Find the intersection point of a line and a plane in 3-D
        /// </summary>
        /// <param name="a">Line</param>
        /// <param name="b">Plane</param>
        /// <returns>point of intersection</returns>
        public static vector operator &(line b, plane a)
        {
            return a & b;
        }
        /// <summary>
        /// Find the intersection point of three planes in 3-D
        /// </summary>
        /// <param name="a">first plane</param>
        /// <param name="b">second plane</param>
        /// <param name="c">third plane</param>
        /// <returns>point of intersection</returns>
        public static vector Intersection(plane a, plane b, plane c)
        {
            double[][] abc = new double[][] { a.normal.ToArray(), b.normal.ToArray(), c.normal.ToArray() };
            // n.x = -d for all planes
            double[] purge_from_x = new double[] { -a.offset, -b.offset, -c.offset };
            DotNetMatrix.GeneralMatrix pm = new DotNetMatrix.GeneralMatrix(abc);
            if (pm.Determinant() == 0.0) throw new ArithmeticException("two or more planes parallel -- no intersection");
            DotNetMatrix.GeneralMatrix px = new DotNetMatrix.GeneralMatrix(purge_from_x, purge_from_x.Length);
            double[] intx = pm.Solve(px).RowPackedCopy;
            return new vector(intx);
        }
        /// <summary>
        /// Find the intersection of two planes in 3-D
        /// </summary>
        /// <param name="a">first plane</param>
        /// <param name="b">second plane</param>
        /// <returns>line of intersection</returns>
        public static line operator &(plane a, plane b)
        {
            vector ray = vector.Cross(a.normal, b.normal);
            if (ray.NormSqr == 0)
                throw new ArithmeticException("plane and plane parallel -- no intersection");
            // The third plane passes through the origin and is perpendicular to the intersection
            // direction, so the returned point is the point on the line closest to the origin.
            vector p = Intersection(a, b, new plane(ray, 0.0));
            return new line(p, ray);
        }
    }
}
