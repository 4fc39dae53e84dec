// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): base class of the application's hubs.
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IHub
    {
        public HubCallerContext Context { get; set; }

        public IHubCallerConnectionContext<dynamic> Clients { get; set; }

        public IGroupManager Groups { get; set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult(0);
        }

        public virtual Task OnReconnected()
        {
            return Task.FromResult(0);
        }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult(0);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
