// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): makes the hub instance for each call.
namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubActivator
    {
        IHub Create(HubDescriptor descriptor);
    }
}
