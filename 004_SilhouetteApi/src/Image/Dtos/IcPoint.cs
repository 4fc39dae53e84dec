/*
 * Two-float point type used in image DTOs, built from a 2D geometry vector or a PointF and
 * convertible back to PointF. The vector constructor narrows doubles to float and throws for any
 * vector that is not two-dimensional.
 */
using System.Drawing;
using Galtetec.Geometry;

namespace Silhouette.Api.Image.Dtos
{
    public sealed class IcPoint
    {
        public IcPoint()
        {
            // Used by Newtonsoft JSON.
        }

        public IcPoint(vector v)
        {
            if (v.Dim != 2)
            {
                throw new System.ArgumentException("Initialising vector must have dimensions of 2");
            }

            this.X = (float)v.x;
            this.Y = (float)v.y;
        }

        public IcPoint(PointF pt)
        {
            this.X = pt.X;
            this.Y = pt.Y;
        }

        public float X { get; set; }
        public float Y { get; set; }

        public PointF ToPointF()
        {
            return new PointF(this.X, this.Y);
        }
    }
}
