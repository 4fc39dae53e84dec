namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Where an image capture's file currently is. There are no explicit values, so the order fixes
    /// the numbers from 0 to 3; inserting a member in the middle would shift them.
    /// </summary>
    public enum ImageCaptureState
    {
        AvailableLocally,
        Missing,
        AvailableRemotely,
        DownloadRequested,

        /// <summary>No image capture has the id asked for.</summary>
        NotFound,

        /// <summary>The image capture was deleted.</summary>
        Deleted,

        // The image export's names for the states above.
        Valid = AvailableLocally,
        Success = AvailableLocally,
        Downloaded = AvailableLocally,
        NotYetUploaded = Missing,
    }
}
