namespace Silhouette.Common.Measurements
{
    /// <summary>
    /// The type of measurements we perform on images. Some measurements are composed of others.
    /// </summary>
    public enum MeasurementTypes
    {
        Area,
        AreaReduction,
        IslandArea,
        Perimeter,
        Length,
        Width,
        Ruler,
        MaxDepth,
        MeanDepth,
        Volume,
        Count,

        // Other names the callers use for these measurements.
        Perimter = Perimeter,
        AreaOfIsland = IslandArea,
        AreaAffecetd = IslandArea,
        AreaOfRuler = Ruler,
        Depth = MaxDepth,
        DepthA = MaxDepth,
        Depth_Average = MeanDepth,
        DepthB = MeanDepth,
        WidthA = Length,
        WidthB = Width,
        WidthPw = Ruler,
    }
}
