namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// How a frame was reduced on the sensor, as stored in <see cref="Frame.DecimationType"/>.
    /// </summary>
    public static class DecimationType
    {
        /// <summary>
        /// Neither subsampling nor binning
        /// </summary>
        public const int None = 0;

        /// <summary>
        /// Sensor subsampling (decimation)
        /// </summary>
        public const int SubSampling = 1;

        /// <summary>
        /// Sensor binning
        /// </summary>
        public const int Binning = 2;
    }
}
