namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The processing status of a mobile 2D image.
    /// </summary>
    public enum Mobile2DImageStatus
    {
        /// <summary>
        /// Numbering jumps from 3 to 11, so FiducialNotDetected must not be assumed to follow
        /// Cancelled.
        /// </summary>
        Capturing = 0,
        Processing = 1,
        Completed = 2,
        Cancelled = 3,
        FiducialNotDetected = 11,
        Confirmed = Completed,
        InvalidFiducial = FiducialNotDetected,
    }
}
