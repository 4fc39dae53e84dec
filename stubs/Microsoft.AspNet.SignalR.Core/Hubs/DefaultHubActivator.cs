// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the activator used when none is registered.
using System;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class DefaultHubActivator : IHubActivator
    {
        private readonly IDependencyResolver resolver;

        public DefaultHubActivator(IDependencyResolver resolver)
        {
            this.resolver = resolver;
        }

        public IHub Create(HubDescriptor descriptor)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException(nameof(descriptor));
            }

            return (resolver.GetService(descriptor.HubType) ?? Activator.CreateInstance(descriptor.HubType)) as IHub;
        }
    }
}
