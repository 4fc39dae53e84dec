/*
 * Creates each SignalR hub by resolving the descriptor's hub type from Windsor inside a scope that
 * ends when the method returns. Release is called on the instance before it is handed to SignalR.
 */
using System;

using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;

using Microsoft.AspNet.SignalR.Hubs;

namespace Silhouette.M2.Api.Infrastructure
{
    /// <summary>
    /// Resolves SignalR hubs out of Windsor.
    /// </summary>
    internal class GaltetecHubActivator : IHubActivator
    {
        private readonly IWindsorContainer container;

        public GaltetecHubActivator(IWindsorContainer container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public IHub Create(HubDescriptor descriptor)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException(nameof(descriptor));
            }

            using (container.BeginScope())
            {
                // The as-cast yields null for a type that does not implement IHub, and that null
                // is returned as is.
                var hub = container.Resolve(descriptor.HubType) as IHub;

                if (hub is not null)
                {
                    container.Release(hub);
                }

                return hub;
            }
        }
    }
}
