/*
 * One ruler line: its colour, optional length, and start and end points.
 */
using System.Drawing;

// ReSharper disable once CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    public class RulerMeasurement
    {
        public Color Colour { get; set; }
        public double? Length { get; set; }
        public PointF Start { get; set; }
        public PointF End { get; set; }

    }
}
