/*
 * Tracks which browser connection currently owns each session. Once a session has stayed
 * disconnected for more than 15 seconds, it removes the session's cached state and tells the star
 * context the camera is unpaired. Connect and disconnect calls update two dictionaries under one
 * lock, and a reconnect within the grace period cancels the pending notice. A timer started in the
 * constructor drives the sweep. The sweep snapshots the disconnected set, picks the expired
 * entries and removes them before sending notices.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Silhouette.Common.Util;
using Silhouette.M2.Api.SignalR;

namespace Silhouette.M2.Api.Services
{
    public sealed class BrowserSessionManager : IBrowserSessionManager, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BrowserSessionManager));
        private readonly ITimer cleanupTimer;
        private readonly IStarContext starContext;
        private readonly IBrowserStateCache browserStateCache;
        /// <summary>
        /// Holds the latest connection id per session. A newer connection for the same session
        /// overwrites the older one.
        /// </summary>
        private readonly Dictionary<string, string> sessionToBrowserConnection = new Dictionary<string, string>();
        /// <summary>
        /// Holds the sessions waiting for an unpair notice, each keyed to the UTC time it
        /// disconnected.
        /// </summary>
        private readonly Dictionary<string, DateTime> disconnectedSessions = new Dictionary<string, DateTime>();
        private readonly object lockObject = new object();

        public BrowserSessionManager(ITimer cleanupTimer, IStarContext starContext, IBrowserStateCache browserStateCache)
        {
            this.starContext = starContext ?? throw new ArgumentNullException(nameof(starContext));
            this.browserStateCache = browserStateCache ?? throw new ArgumentNullException(nameof(browserStateCache));
            this.cleanupTimer = cleanupTimer ?? throw new ArgumentNullException(nameof(cleanupTimer));
            // Ticks may arrive on a different thread from the hub calls, which is why every
            // dictionary access takes lockObject.
            this.cleanupTimer.Elapsed += (_, __) => SendDisconnectNotifications();
            cleanupTimer.Start();
        }

        public void BrowserConnected(string connectionId, string sessionId)
        {
            lock (lockObject)
            {
                sessionToBrowserConnection[sessionId] = connectionId;
                // Reconnecting clears any pending disconnect, so no unpair notice goes out for a
                // session that came back within the grace period.
                disconnectedSessions.Remove(sessionId);
            }
        }

        public void BrowserDisconnected(string connectionId, string sessionId)
        {
            lock (lockObject)
            {
                // Only the connection currently recorded for the session counts. A late disconnect
                // from an older connection, after the session has already reconnected on a new
                // one, is ignored.
                if (sessionToBrowserConnection.TryGetValue(sessionId, out var value) && connectionId == value)
                {
                    sessionToBrowserConnection.Remove(sessionId);
                    disconnectedSessions[sessionId] = SystemTime.UtcNow();
                }
            }
        }

        public bool TryGetBrowserConnectionId(string sessionId, out string connectionId)
        {
            lock (lockObject)
            {
                return sessionToBrowserConnection.TryGetValue(sessionId, out connectionId);
            }
        }

        private string[] GetDisconnectedSessions(DateTime maxAgeUtc)
        {
            List<KeyValuePair<string, DateTime>> allDisconnectedSessions;
            lock (lockObject)
            {
                // Copies the dictionary under the lock so that the filtering below runs without
                // holding it.
                allDisconnectedSessions = disconnectedSessions.ToList();
            }

            // The comparison is strict less-than, so a session that disconnected exactly at the
            // cutoff waits for the next tick.
            var arrayOfExpiredSessions = allDisconnectedSessions
                .Where(kvp => kvp.Value < maxAgeUtc)
                .Select(kvp => kvp.Key)
                .ToArray();

            // After this method returns, the caller is going to notify the websites
            // that these sessions are disconnected.
            // So after we have gotten the list, let's go ahead and remove them from
            // the disconnected sessions list to avoid notifying them twice.
            if (arrayOfExpiredSessions.Any())
            {
                lock (lockObject)
                {
                    foreach (var session in arrayOfExpiredSessions)
                    {
                        disconnectedSessions.Remove(session);
                    }
                }
            }

            return arrayOfExpiredSessions;
        }

        private void SendDisconnectNotifications()
        {
            // Example: at t=20s the cutoff is t=5s, so a session that disconnected at t=4s is
            // notified and one at t=6s is not. With 5-second ticks, a notice goes out roughly 15
            // to 20 seconds after the disconnect.
            var cutoffUtc = SystemTime.UtcNow().AddSeconds(-15);

            var sessionIdList = GetDisconnectedSessions(cutoffUtc);

            foreach (var sessionId in sessionIdList)
            {
                browserStateCache.RemoveState(sessionId);
                Log.InfoFormat("Notifying star that session is disconnected: {0}", sessionId);
                // Passes an empty serial, as BrowserSessionManagerUsb does for its unpair notice.
                starContext.CameraUnpaired(sessionId, string.Empty);
            }
        }

        /// <summary>
        /// Stops only the timer; tracked sessions stay in memory.
        /// </summary>
        public void Dispose()
        {
            cleanupTimer.Stop();
        }
    }
}
