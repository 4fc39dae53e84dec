using System;

namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// Represents a failed file upload or download during sync.
    /// </summary>
    public class FileTransferException : Exception
    {
        public FileTransferException(string message) : base(message)
        {
        }
    }
}
