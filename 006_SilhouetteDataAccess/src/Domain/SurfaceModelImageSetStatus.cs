namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The processing status of a surface model image set.
    /// </summary>
    public enum SurfaceModelImageSetStatus
    {
        /// <summary>
        /// Values 0 to 3 match Mobile2DImageStatus. Error, Retrying and UploadError come only after
        /// those.
        /// </summary>
        Capturing = 0,
        Processing = 1,
        Completed = 2,
        Cancelled = 3,
        Error = 4,
        Retrying = 5,
        UploadError = 6,
    }
}
