/*
 * A mutable float X/Y pair that converts to and from System.Drawing.PointF by copying both
 * coordinates each way.
 */
using System.Drawing;

namespace Silhouette.M2.Api.Dtos
{
    public class IcPoint
    {
        public IcPoint()
        {
        }

        public IcPoint(PointF pt)
        {
            X = pt.X;
            Y = pt.Y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public PointF ToPointF()
        {
            return new PointF(X, Y);
        }
    }
}
