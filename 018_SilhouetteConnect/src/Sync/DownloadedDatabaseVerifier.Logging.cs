namespace Silhouette.Connect.Sync
{
    using log4net;

    public partial class DownloadedDatabaseVerifier
    {
        /// <summary>
        /// Shared by all parts of the partial class and named after the verifier type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DownloadedDatabaseVerifier));
    }
}
