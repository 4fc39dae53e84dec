namespace Silhouette.Processing.ScanDataRecord.BrightnessCorrection
{
    /// <summary>
    /// Settings for the brightness filter
    /// </summary>
    public interface IBrightnessFilterSettings : IBrightnessSettings
    {
        /// <summary>
        /// Apply a gain boost towards the target average gray level
        /// </summary>
        bool ApplyAverageGrayLevelGainBoost { get; }

        /// <summary>
        /// The target average gray level
        /// </summary>
        byte TargetAverageGrayLevel { get; }
    }
}
