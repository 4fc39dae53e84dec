// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): settings handed to MapSignalR.
namespace Microsoft.AspNet.SignalR
{
    public class HubConfiguration
    {
        public IDependencyResolver Resolver { get; set; } = GlobalHost.DependencyResolver;
    }
}
