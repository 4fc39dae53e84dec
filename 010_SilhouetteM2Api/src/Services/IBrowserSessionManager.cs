/*
 * Maps sessions to browser connections; controllers call TryGetBrowserConnectionId to authorize
 * USB pings under the wired session id.
 */
using System.Collections.Concurrent;

namespace Silhouette.M2.Api.Services
{
    public interface IBrowserSessionManager
    {
        void BrowserConnected(string connectionId, string sessionId);

        void BrowserDisconnected(string connectionId, string sessionId);

        bool TryGetBrowserConnectionId(string sessionId, out string connectionId);
    }
}
