// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): hands out hub contexts for sending to
// clients from outside a hub.
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : IHub;

        IHubContext GetHubContext(string hubName);
    }
}
