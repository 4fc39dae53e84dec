// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the process-wide resolver and connection manager.
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        private static readonly DefaultDependencyResolver Resolver = new DefaultDependencyResolver();

        public static IDependencyResolver DependencyResolver => Resolver;

        public static IConnectionManager ConnectionManager => Infrastructure.ConnectionManager.For(Resolver);
    }
}
