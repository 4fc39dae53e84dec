// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the resolver GlobalHost starts with.
using System;
using System.Collections.Concurrent;

namespace Microsoft.AspNet.SignalR
{
    public class DefaultDependencyResolver : IDependencyResolver
    {
        /// <summary>
        /// Starts empty here, unlike SignalR's resolver, which registers its own services on
        /// construction.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Func<object>> activators = new ConcurrentDictionary<Type, Func<object>>();

        public virtual object GetService(Type serviceType)
        {
            return activators.TryGetValue(serviceType, out var activator) ? activator() : null;
        }

        public virtual void Register(Type serviceType, Func<object> activator)
        {
            activators[serviceType] = activator;
        }
    }
}
