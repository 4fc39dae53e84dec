/*
 * Holds the name, SHA-256 hash, byte size and download URL of a database the server has prepared.
 * It is built either from a SyncResponseMessage or by Json.NET through the constructor marked
 * JsonConstructor.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Silhouette.Synchronisation.DataTypes;

namespace Silhouette.Connect.Sync
{
    [PublicAPI]
    public class DownloadDatabaseDetails
    {
        [JsonConstructor]
        public DownloadDatabaseDetails(string newDatabaseName, string hash, int fileSize, string downloadUrl)
        {
            NewDatabaseName = newDatabaseName;
            Hash = hash;
            FileSize = fileSize;
            DownloadUrl = downloadUrl;
        }

        public DownloadDatabaseDetails(SyncResponseMessage message) : 
            this(message.NewDatabaseName, message.Hash, message.FileSize, message.DownloadUrl)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
        }

        public string NewDatabaseName { get; }
        public string Hash { get; }
        /// <summary>
        /// The verifier compares this value for exact equality with the downloaded file's length.
        /// </summary>
        public int FileSize { get; }
        public string DownloadUrl { get; }
    }
}
