/*
 * Converts lists both ways between IcPoint and System.Drawing.PointF, building a new list on each
 * call. IcPoint.ToPointF and the IcPoint(PointF) constructor convert each point.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Silhouette.M2.Api.Dtos
{
    internal static class IcPointExtensions
    {
        public static List<PointF> ToPointFList(this IEnumerable<IcPoint> points)
        {
            return points.Select(p => p.ToPointF()).ToList();
        }

        public static List<IcPoint> ToIcPointList(this IEnumerable<PointF> points)
        {
            return points.Select(p => new IcPoint(p)).ToList();
        }
    }
}
