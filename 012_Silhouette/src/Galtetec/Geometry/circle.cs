/*
 * Represents a 2-D circle by its centre and squared radius, and intersects two circles
 * algebraically on squared lengths, so the only square root taken is for the half-chord.
 */
using System;
using System.Collections.Generic;

namespace Galtetec.Geometry
{
    public struct circle
    {
        /// <summary>
        /// A circle is defined by centre and radius squared
        /// </summary>
        /// <param name="centre">centre of circle</param>
        /// <param name="radius_squared">radius of circle squared</param>

        private vector centre;
        private double radius_squared;
        private int dim;
        public circle(vector centre, double radius_squared)
        {
            if (centre.Dim != 2)
                throw new ArgumentException("Circles only defined for 2d");
            this.centre = centre;
            this.radius_squared = radius_squared;
            dim = this.centre.Dim;
        }
        public int Dim
        {
            get { return dim; }
        }
        public static List<vector> operator &(circle a, circle b)
        {
            return Intersection(a, b);
        }
        /// <summary>
        /// Returns an empty list for disjoint circles, one point when they touch, two when they
        /// cross, and a single NaN vector when the centres coincide.
        /// </summary>
        public static List<vector> Intersection(circle a, circle b)
        {
            List<vector> intx = new List<vector>();
            vector d = b.centre - a.centre;
            double k = d.NormSqr;
            if (k == 0.0)
            {
                intx.Add(vector.NaN());
                return intx;
            }
            double rd = b.radius_squared - a.radius_squared;
            double rs = b.radius_squared + a.radius_squared;
            // det is 4k times the squared half-chord, and a touch needs det exactly 0. E.g.
            // centres (0,0) and (1,0), both r²=1: k=1, rd=0, rs=2, det=3, h=0.5, midpoint (0.5,0),
            // scale √3/2, giving (0.5, ±0.866).
            double det = 2.0 * rs * k - k * k - rd * rd;
            if (det < 0)// no intersection
                return intx;
            double h = (1 - rd / k) / 2.0;
            vector midpoint = a.centre + h * d;
            if (det > 0)
            {
                det = Math.Sqrt(det) / k / 2.0;
                vector offs = d * det;
                intx.Add(new vector(midpoint[0] - offs[1], midpoint[1] + offs[0]));
                intx.Add(new vector(midpoint[0] + offs[1], midpoint[1] - offs[0]));

            }
            else
                intx.Add(midpoint);
            return intx;
        }
    }
}
