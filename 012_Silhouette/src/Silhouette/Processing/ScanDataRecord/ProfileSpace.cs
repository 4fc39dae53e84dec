namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// The coordinate space a profile is expressed in
    /// </summary>
    public enum ProfileSpace
    {
        /// <summary>
        /// Image coordinates
        /// </summary>
        Image = 0,

        /// <summary>
        /// Object coordinates
        /// </summary>
        Object = 1
    }
}
