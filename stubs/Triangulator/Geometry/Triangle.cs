// Stand-in for Triangulator.Geometry.Triangle (Triangulator is not served): three indices into the
// point list that was triangulated.
namespace Triangulator.Geometry
{
    public struct Triangle
    {
        public int p1;
        public int p2;
        public int p3;

        public Triangle(int point1, int point2, int point3)
        {
            p1 = point1;
            p2 = point2;
            p3 = point3;
        }
    }
}
