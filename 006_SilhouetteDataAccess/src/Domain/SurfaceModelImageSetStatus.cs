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

        // The surface modelling service's and job's names for the states above.
        Pending = Capturing,
        NotSubmitted = Processing,
        Done = Completed,
        Success = Completed,
        ProcessedSuccessfully = Completed,
        ProcessingFailedNotRecoverable = Error,
        ProcessingFailedWillRetry = Retrying,

        /// <summary>The user confirmed the set; the next upload starts processing.</summary>
        Confirmed = 7,

        /// <summary>The set waits to be issued to the surface modelling service.</summary>
        PendingIssueToSfm = 8,

        /// <summary>The surface model was deleted.</summary>
        SurfaceDeleted = 9,

        /// <summary>An image that has no surface model set.</summary>
        NotSurfaceModeled = 10,
    }
}
