// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): where the server looks up its services
// (the hub activator, the JSON serializer).
using System;

namespace Microsoft.AspNet.SignalR
{
    public interface IDependencyResolver
    {
        object GetService(Type serviceType);

        void Register(Type serviceType, Func<object> activator);
    }
}
