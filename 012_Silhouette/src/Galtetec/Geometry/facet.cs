using System;
namespace Galtetec.Geometry
{
    public struct facet
    {
        /// <summary>
        /// A facet is a planar polygon in 3-D. It does no checking that the points are coplanar
        /// </summary>
        /// <param name="a">Corner of polygon</param>
        /// <param name="b">corner of polygon</param>
        /// <param name="c">corner of polygon</param>
        public readonly vector a;
        public readonly vector b;
        public readonly vector c;
        public readonly plane p;
        public readonly int dim;
        public readonly vector min;
        public readonly vector max;
        private line bc;
        /// <summary>
        /// For 3-D vertices the plane is built from them; in other dimensions p is left as a
        /// default plane and the line intersection operator throws.
        /// </summary>
        public facet(vector a, vector b, vector c)
        {
            if (a.Dim != b.Dim || a.Dim != c.Dim)
                throw new ArgumentException("all vertices must be of same dimension");
            this.a = a;
            this.b = b;
            this.c = c;
            dim = a.Dim;
            if (dim == 3)
                p = new plane(a, b, c);
            else
                p = new plane();
            min = vector.Min(a, vector.Min(b, c));
            max = vector.Max(a, vector.Max(b, c));

            // The edge from b to c, parametrised 0 at b and 1 at c; Inside uses it.
            bc = new line(b, c - b);
        }

        /// <summary>
        /// Find the intersection point of line and plane
        /// </summary>
        /// <returns>point of intersection</returns>
        public static vector operator &(line a, facet b)
        {
            if (b.dim != 3)
                throw new ArgumentException("line - facet intersection only defined in 3-D");
            return a & b.p;
        }
        /// <summary>
        /// Find the intersection point of line and plane
        /// </summary>
        /// <returns>point of intersection</returns>
        public static vector operator &(facet b, line a)
        {
            return a & b;
        }
        /// <summary>
        /// Calculate the surface normal of the polygon
        /// </summary>
        public vector Normal
        {
            get
            {
                return vector.Cross((b - a), (c - a));
            }
        }
        /// <summary>
        /// Calculate the area of the "polygon"
        /// </summary>
        public double Area
        {
            get
            {
                return this.Normal.Norm / 2.0;
            }
        }
        /// <summary>
        /// Calculates whether the point lies within the triangle.
        /// </summary>
        /// <param name="d">the point</param>
        /// <param name="s">the barracentric u coordinate of the point d</param>
        /// <param name="t">the barracentric v coordinate of the point d</param>
        /// <returns>true if the point is within the triangle</returns>
        public bool Inside(vector d, out double s, out double t)
        {
            s = t = 0.0;
            line l = new line(a, d - a);
            // A d equal to vertex a counts as inside.
            if (l.ray.NormSqr == 0.0)
                return true;
            double[] st = (l) & (bc);
            // Null means the ray is parallel to bc, which is treated as outside.
            if (st == null)
                return false;
            s = st[0]; t = st[1];
            return s > 0.99999 && t > -0.00001 && t < 1.00001;
        }
    }
}
