using System;

namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// Represents a failed sync attempt due to unauthorized error.
    /// </summary>
    public class SyncUnauthorizedException : Exception
    {
        /// <summary>
        /// Thrown when no access token could be obtained.
        /// </summary>
        public SyncUnauthorizedException() : base()
        {
        }
    }
}
