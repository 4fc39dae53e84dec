// Stand-in for MIConvexHull's DefaultVertex: a hull vertex holding its coordinates.
namespace MIConvexHull
{
    public class DefaultVertex
    {
        public double[] Position { get; set; }
    }
}
