// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the client proxies of a hub; a method called
// on one is sent to those clients.
namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T All { get; }

        T Client(string connectionId);

        T Group(string groupName, params string[] excludeConnectionIds);
    }

    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
        T Caller { get; }
    }
}
