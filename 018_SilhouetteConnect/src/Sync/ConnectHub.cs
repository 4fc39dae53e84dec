/*
 * Logs each SignalR connection lifecycle event with the connection id, then returns the base Hub
 * task unchanged. The hub is exposed to clients under the name "connecthub", not the class name.
 */
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Silhouette.Connect.Sync
{
    [HubName("connecthub")]
    public class ConnectHub : Hub
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectHub));

        public override Task OnConnected()
        {
            Log.Info("OnConnected. Connection Id: " + Context.ConnectionId);
            return base.OnConnected();
        }

        /// <summary>
        /// SignalR sets stopCalled when the client asked to stop, rather than the connection timing
        /// out. It is only passed on, not logged.
        /// </summary>
        public override Task OnDisconnected(bool stopCalled)
        {
            Log.Info("OnDisconnected.  Connection Id: " + Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }

        public override Task OnReconnected()
        {
            Log.Info("OnReconnected.  Connection Id: " + Context.ConnectionId);
            return base.OnReconnected();
        }
    }
}
