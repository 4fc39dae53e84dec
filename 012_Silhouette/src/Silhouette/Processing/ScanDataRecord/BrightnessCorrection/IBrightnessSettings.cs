namespace Silhouette.Processing.ScanDataRecord.BrightnessCorrection
{
    /// <summary>
    /// Settings for brightness correction
    /// </summary>
    public interface IBrightnessSettings
    {
        /// <summary>
        /// Is brightness correction enabled
        /// </summary>
        bool BrightnessCorrectionEnabled { get; }

        /// <summary>
        /// Threshold for brightness correction
        /// </summary>
        decimal BrightnessCorrectionThreshold { get; }

        /// <summary>
        /// Percentage of the image used as brightness rectangle
        /// </summary>
        decimal BrightnessRectanglePercentage { get; }

        /// <summary>
        /// Percentage of over exposed pixels
        /// </summary>
        decimal BrightnessPercentageOverExposed { get; }
    }
}
