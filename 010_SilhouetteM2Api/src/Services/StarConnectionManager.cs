/*
 * Records the current SignalR connection for each star by serial number. When that same connection
 * drops, it tells the website context the camera disconnected. The dictionary is updated under a
 * lock, while the website notification is awaited after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Silhouette.M2.Api.SignalR;

namespace Silhouette.M2.Api.Services
{
    public class StarConnectionManager : IStarConnectionManager
    {
        private readonly IWebsiteContext websiteContext;
        private readonly Dictionary<string, string> serialToStarConnection = new Dictionary<string, string>();
        private readonly object lockObject = new object();

        public StarConnectionManager(IWebsiteContext websiteContext)
        {
            this.websiteContext = websiteContext ?? throw new ArgumentNullException(nameof(websiteContext));
        }

        public void StarConnected(string connectionId, StarRequestDetails starRequestDetails)
        {
            if (starRequestDetails == null)
            {
                throw new ArgumentNullException(nameof(starRequestDetails));
            }

            lock (lockObject)
            {
                // A reconnecting star overwrites its earlier connection id, so a later disconnect
                // from the older connection is ignored.
                serialToStarConnection[starRequestDetails.StarSerialNumber] = connectionId;
            }
        }

        public async Task StarDisconnected(string connectionId, StarRequestDetails starDetails)
        {
            if (starDetails == null)
            {
                throw new ArgumentNullException(nameof(starDetails));
            }

            // The flag carries the decision out of the lock block, because C# does not allow await
            // inside a lock.
            var shouldNotifyWebsites = false;

            lock (lockObject)
            {
                if (serialToStarConnection.TryGetValue(starDetails.StarSerialNumber, out var value) &&
                    connectionId == value)
                {
                    serialToStarConnection.Remove(starDetails.StarSerialNumber);
                    shouldNotifyWebsites = true;
                }
            }

            if (shouldNotifyWebsites)
            {
                // Passes the session id from the disconnecting request's details together with the
                // serial.
                await websiteContext.CameraDisconnected(starDetails.SessionId, starDetails.StarSerialNumber);
            }
        }
    }
}
