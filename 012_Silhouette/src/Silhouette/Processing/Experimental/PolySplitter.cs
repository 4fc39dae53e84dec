/*
 * Two internal enums: a point's side of a line, and a polygon set operation.
 */
using Galtetec.Geometry;

namespace Silhouette.Processing.Experimental
{
    internal enum LineSide
    {
        On, Left, Right
    }

    internal enum Operation
    {
        Union, Intersect, Difference
    }
}
