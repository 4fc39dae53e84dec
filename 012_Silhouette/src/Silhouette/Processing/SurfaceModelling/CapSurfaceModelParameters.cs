/*
 * Optional tuning values for cap surface modelling, each null until set, with pixel or millimetre
 * units given in their names.
 */
namespace Silhouette.Processing.SurfaceModelling
{
    public class CapSurfaceModelParameters
    {
        public double? OutlineOutsideKeepRadiusPixels = null;
        public int? OutlineOutsideMaxPoints = null;
        public double? OutlineResampleMaxSpacingPixels = null;
        public int? OutlineContextInsideMaxPoints = null;
        public double? RulerOutsideKeepRadiusPixels = null;
        public int? RulerOutsideMaxPoints = null;
        public double? Measurement1DResampleMaxSpacingMM = null;
        public double? MaxDepthPercentile = null;
        public int? MaxDepthIgnoreCount = null;
    }
}
