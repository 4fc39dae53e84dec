using System;

namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// Represents a sync step that failed with a known cause, given in the message.
    /// </summary>
    public class SyncException : Exception
    {
        public SyncException(string message) : base(message)
        {
        }
    }
}
