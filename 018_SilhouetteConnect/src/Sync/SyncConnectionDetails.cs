/*
 * Holds the sync server URI and an optional proxy URI, and derives the upload handler and base
 * URIs from the sync URI.
 */
using System;

namespace Silhouette.Connect.Sync
{
    public class SyncConnectionDetails
    {
        public SyncConnectionDetails(Uri syncUrl, Uri proxyUrl)
        {
            SyncUrl = syncUrl ?? throw new ArgumentNullException(nameof(syncUrl));
            ProxyUrl = proxyUrl;
        }

        public Uri SyncUrl { get; }

        public Uri ProxyUrl { get; }

        /// <summary>
        /// The URI is resolved relative to SyncUrl, so a final segment without a trailing slash is
        /// replaced.
        /// </summary>
        public Uri UploadHandlerUri => new Uri(SyncUrl, "SilhouetteSyncServer/UploadHandler.ashx");

        public Uri BaseUri => new Uri(SyncUrl, ".");
    }
}
