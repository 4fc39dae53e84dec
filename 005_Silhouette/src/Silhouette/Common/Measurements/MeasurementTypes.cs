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
    }
}
