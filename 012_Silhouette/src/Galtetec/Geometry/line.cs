using System;

namespace Galtetec.Geometry
{
    public struct line
    {
        /// <summary>
        /// A line is defined by an origin and a direction, note that the line is infinite, i.e., a and x can have arbitrary magnitude
        /// </summary>
        /// <param name="point">point on line</param>
        /// <param name="ray">direction of line</param>
        public readonly vector point;
        public readonly vector ray;
        private readonly int dim;
        private vector min, max;

        public line(vector point, vector ray)
        {
            if (point.Dim != ray.Dim)
                throw new ArgumentException("Arguments must be same dimension");
            this.point = point;
            this.ray = ray;
            dim = this.point.Dim;
            min = vector.Min(point, point + ray);
            max = vector.Max(point, point + ray);
        }
        public int Dim
        {
            get { return dim; }
        }
        public vector Min
        {
            get { return min; }
        }
        public vector Max
        {
            get { return max; }
        }
        public line Normalize
        {
            get { return new line(point, ray.Normalize); }
        }

        /// <summary>
        /// Returns point + t·ray; t is in units of the ray length, not distance, unless the line is
        /// normalised.
        /// </summary>
        public vector Eval(double t)
        {
            return point + t * ray;
        }
        /// <summary>
        /// Transform line (a) using a matrix (m)
        /// </summary>
        /// <param name="m">transformation matrix</param>
        /// <param name="a">line to be transformed</param>
        /// <returns>transformed line</returns>
        public static line operator *(DotNetMatrix.GeneralMatrix m, line a)
        {
            // A matrix wider than the line, such as a homogeneous transform, is applied in full to
            // the point, but only its top-left dim×dim block is applied to the direction.
            if (m.ColumnDimension == a.dim)
                return new line(m * a.point, m * a.ray);
            else
                return new line(m * a.point, m.GetMatrix(0, a.dim - 1, 0, a.dim - 1) * a.ray);
        }

        /// <summary>
        /// Use to find the closest point on the line to a given point
        /// </summary>
        /// <param name="a">line to search</param>
        /// <param name="b">point</param>
        public static double operator &(line a, vector b)
        {
            // Returns the parameter t of the foot of the perpendicular, for use with Eval. A zero
            // ray gives 0, the line's point.
            double rr = a.ray.NormSqr;
            if (rr == 0.0)
                return 0.0;
            return vector.Dot(a.ray, (b - a.point)) / rr;
        }
        /// <summary>
        /// Use to find the closest point on the line to a given point
        /// </summary>
        /// <param name="a">point</param>
        /// <param name="b">line to search</param>
        public static double operator &(vector b, line a)
        {
            return a & b;
        }
        /// <summary>
        /// Use to find the shortest line segment between two lines
        /// </summary>
        /// <param name="a">first line</param>
        /// <param name="b">second line</param>

        public static double[] operator &(line a, line b)
        {
            // http://mathworld.wolfram.com/Line-LineIntersection.html

            var ar2 = a.ray.NormSqr;
            var br2 = b.ray.NormSqr;
            var arbr = vector.Dot(a.ray, b.ray);
            var det = arbr * arbr - ar2 * br2;
            if (det == 0.0)
                return null;
            var v = a.point - b.point;
            var ava = vector.Dot(a.ray, v);
            var avb = vector.Dot(b.ray, v);
            var ta = (br2 * ava - arbr * avb) / det;
            var tb = (arbr * ava - ar2 * avb) / det;

            return new double[] { ta, tb };
        }
    }
}
