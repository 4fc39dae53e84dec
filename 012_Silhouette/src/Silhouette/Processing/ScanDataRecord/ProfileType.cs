namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// The kind of profile data
    /// </summary>
    public enum ProfileType
    {
        /// <summary>
        /// Points as detected
        /// </summary>
        Detected = 0,

        /// <summary>
        /// Points after filtering
        /// </summary>
        Filtered = 1,

        /// <summary>
        /// Points after interpolation
        /// </summary>
        Interpolated = 2
    }
}
