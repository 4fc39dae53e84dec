/*
 * Keeps a single current browser connection regardless of session, so the most recent
 * BrowserConnected call wins. A disconnect from that connection clears it and sends the unpaired
 * notice at once, with no grace period. Disconnects from any other connection are only logged as
 * out of sequence. Lookups return the current connection for any non-empty session id.
 */
using System;

using log4net;

using Silhouette.M2.Api.SignalR;

namespace Silhouette.M2.Api.Services
{
    public class BrowserSessionManagerUsb : IBrowserSessionManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BrowserSessionManagerUsb));
        private readonly IStarContext starContext;
        /// <summary>
        /// Null when no browser is connected. The session id is never stored, so all sessions share
        /// this one value.
        /// </summary>
        private string currentConnectionId;
        private readonly object lockObject = new object();

        public BrowserSessionManagerUsb(IStarContext starContext)
        {
            this.starContext = starContext ?? throw new ArgumentNullException(nameof(starContext));
        }

        public void BrowserConnected(string connectionId, string sessionId)
        {
            lock (lockObject)
            {
                Log.DebugFormat("BrowserConnected. Current Connection '{0}' Received Connection '{1}' Session {2}", currentConnectionId, connectionId, sessionId);
                // Overwrites without checking the previous connection. A later disconnect from the
                // older connection then falls into the out-of-sequence branch.
                currentConnectionId = connectionId;
            }
        }

        public void BrowserDisconnected(string connectionId, string sessionId)
        {
            lock (lockObject)
            {
                Log.DebugFormat("BrowserDisconnected. Current Connection '{0}' Received Connection '{1}' Session {2}", currentConnectionId, connectionId, sessionId);
                if (connectionId == currentConnectionId)
                {
                    Log.Info("Clearing current connection and sending unpaired message");
                    currentConnectionId = null;
                    starContext.CameraUnpaired(sessionId, string.Empty);
                }
                else
                {
                    Log.WarnFormat("Disconnect received out of sequence. Current Connection '{0}' Received Connection '{1}' Session {2}", currentConnectionId, connectionId, sessionId);
                }
            }
        }

        public bool TryGetBrowserConnectionId(string sessionId, out string connectionId)
        {
            lock (lockObject)
            {
                Log.DebugFormat("TryGetBrowserConnectionId. Current Connection '{0}' Session {1}", currentConnectionId, sessionId);
                // A null or empty session id gets no connection even when one is current.
                if (string.IsNullOrEmpty(sessionId))
                {
                    connectionId = null;
                    return false;
                }

                // Returns false, with connectionId null, when no browser is connected.
                connectionId = currentConnectionId;
                return currentConnectionId != null;
            }
        }
    }
}
