// Stand-in for Triangulator.Geometry.Point (Triangulator is not served): a 2-D point to triangulate.
namespace Triangulator.Geometry
{
    public class Point
    {
        public double X;
        public double Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
