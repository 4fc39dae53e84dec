/*
 * Extends the outline DTO with measured values: length and width axes, axis extent method and
 * island flag, plus optional area, depth, volume and perimeter figures that may be absent.
 */
using static Galtetec.Geometry.polygon;

namespace Silhouette.Api.Image.Dtos
{
    public class OutlineWithMeasurementsDto : OutlineDto
    {
        public AxisDto Length { get; set; }
        public AxisDto Width { get; set; }
        public ExtentMethod? AxisExtentMethod { get; set; }
        public bool IsIsland { get; set; }
        public double? Area { get; set; }
        public double? MaxDepth { get; set; }
        public double? MeanDepth { get; set; }
        public double? Volume { get; set; }
        public double? Perimeter { get; set; }
    }
}
