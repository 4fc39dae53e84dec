namespace Silhouette.Connect.Sync
{
    using System.IO;

    /// <summary>
    /// Checks a downloaded database archive against the details the server sent; throws when it does not match.
    /// </summary>
    public interface IDownloadedDatabaseVerifier
    {
        void Verify(FileInfo databaseZipFile, DownloadDatabaseDetails databaseDetails);
    }
}
