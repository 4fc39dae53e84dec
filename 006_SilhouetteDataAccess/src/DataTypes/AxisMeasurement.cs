/*
 * Holds an optional width and length, the start and end points of each measured segment, and an
 * optional extent method from the imported polygon type.
 */
using System.Drawing;
using static Galtetec.Geometry.polygon;

// ReSharper disable once CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    public class AxisMeasurement
    {
        public double? Width { get; set; }
        public double? Length { get; set; }
        /// <summary>
        /// The endpoints are not nullable, so while unset they default to the origin point even
        /// when Width or Length is null.
        /// </summary>
        public PointF WidthStart { get; set; }
        public PointF WidthEnd { get; set; }
        public PointF LengthStart { get; set; }
        public PointF LengthEnd { get; set; }
        public ExtentMethod? AxisExtentMethod { get; set; }
    }
}
