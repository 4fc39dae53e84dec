namespace Silhouette.Processing.Calibration
{
    /// <summary>
    /// Data class defining a camera calibration color temperature pixel response
    /// </summary>
    public sealed class ColorTemperature
    {
        /// <summary>
        /// Pixel white response for red channel
        /// </summary>
        public int Red { get; set; }

        /// <summary>
        /// Pixel white response for green channel
        /// </summary>
        public int Green { get; set; }

        /// <summary>
        /// Pixel white response for blue channel
        /// </summary>
        public int Blue { get; set; }
    }
}
