// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): a hub's clients and groups, used from outside the hub.
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }

        IGroupManager Groups { get; }
    }
}
