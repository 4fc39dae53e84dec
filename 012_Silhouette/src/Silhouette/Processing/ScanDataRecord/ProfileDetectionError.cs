namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Errors that may occur when detecting laser profiles
    /// </summary>
    public enum ProfileDetectionError
    {
        /// <summary>
        /// No error
        /// </summary>
        None = 0,

        /// <summary>
        /// Laser 1 was not detected
        /// </summary>
        Laser1Missing = 1,

        /// <summary>
        /// Laser 2 was not detected
        /// </summary>
        Laser2Missing = 2,

        /// <summary>
        /// Laser 3 was not detected
        /// </summary>
        Laser3Missing = 3
    }
}
