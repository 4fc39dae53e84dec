// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): what the server sets on and calls on a hub.
using System;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHub : IDisposable
    {
        HubCallerContext Context { get; set; }

        IHubCallerConnectionContext<dynamic> Clients { get; set; }

        IGroupManager Groups { get; set; }

        Task OnConnected();

        Task OnReconnected();

        Task OnDisconnected(bool stopCalled);
    }
}
