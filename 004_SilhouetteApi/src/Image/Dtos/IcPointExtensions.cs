/*
 * Sequence conversions between IcPoint and PointF in both directions; nothing is converted until
 * the result is enumerated, so a null element only throws then.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Silhouette.Api.Image.Dtos
{
    public static class IcPointExtensions
    {
        public static IEnumerable<PointF> ToPointF(this IEnumerable<IcPoint> points)
        {
            return points.Select(p => p.ToPointF());
        }

        public static IEnumerable<IcPoint> ToIcPoint(this IEnumerable<PointF> points)
        {
            return points.Select(p => new IcPoint(p));
            }
    }
}
