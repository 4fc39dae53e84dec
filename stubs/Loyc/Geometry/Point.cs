// Stand-in for Loyc.Geometry.Point<T> (Loyc is not served): a 2-D point with X and Y.
namespace Loyc.Geometry
{
    public struct Point<T>
    {
        public T X;
        public T Y;

        public Point(T x, T y)
        {
            X = x;
            Y = y;
        }
    }
}
