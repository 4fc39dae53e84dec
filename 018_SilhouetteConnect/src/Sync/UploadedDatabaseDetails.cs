using System;
using Newtonsoft.Json;
#pragma warning disable CA1724

namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// An immutable class containing the name of the uploaded zip file on the remote host,
    /// and the name of the database within that zip.
    /// </summary>
    public class UploadedDatabaseDetails
    {
        /// <summary>
        /// Used only for NoDatabaseToUpload; its empty backup name makes HasDatabase false.
        /// </summary>
        private UploadedDatabaseDetails()
        {
            ZipFile = ZipFileHash = DatabaseBackupName = string.Empty;
        }

        [JsonConstructor]
        public UploadedDatabaseDetails(string zipFile, string zipFileHash, string databaseBackupName)
        {
            ZipFile = zipFile ?? throw new ArgumentNullException(nameof(zipFile));
            DatabaseBackupName = databaseBackupName ?? throw new ArgumentNullException(nameof(databaseBackupName));
            ZipFileHash = zipFileHash ?? throw new ArgumentNullException(nameof(zipFileHash));
        }

        /// <summary>
        /// Decides DownloadOnly in the sync request; not serialised because it derives from
        /// DatabaseBackupName.
        /// </summary>
        [JsonIgnore]
        public bool HasDatabase => !string.IsNullOrEmpty(DatabaseBackupName);

        public string ZipFile { get; }

        public string DatabaseBackupName { get; }

        public string ZipFileHash { get; }

        /// <summary>
        /// Shared instance for a sync with no local database to upload.
        /// </summary>
        public static readonly UploadedDatabaseDetails NoDatabaseToUpload = new();
    }
}
