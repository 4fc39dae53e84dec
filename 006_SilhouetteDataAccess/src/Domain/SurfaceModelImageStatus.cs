namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The processing status of a surface model image.
    /// </summary>
    public enum SurfaceModelImageStatus
    {
        /// <summary>
        /// The first state is Captured, not Capturing as in the image set status.
        /// </summary>
        Captured = 0,
        Processing = 1,
        Completed = 2,
        Cancelled = 3,
        Error = 4,
        Retrying = 5,

        // The surface modelling service's and job's names for the states above.
        Pending = Captured,
        NotSubmitted = Captured,
        Submitted = Processing,
        Processed = Completed,
        ProcessedSuccessfully = Completed,
        ErrorNotRecoverable = Error,
        ErrorRetryUpload = Retrying,

        /// <summary>The image waits to be issued to the surface modelling service.</summary>
        PendingIssueToSfm = 6,
    }
}
