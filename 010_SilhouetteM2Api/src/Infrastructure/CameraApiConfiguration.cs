/*
 * Extension methods that add SignalR to an OWIN pipeline and have its hubs created through a
 * Windsor container. Each overload first registers a GaltetecHubActivator as the global
 * IHubActivator. The Configure overloads then map SignalR at its default path, while the Run
 * overloads run it as the pipeline's handler without a mapped path. A null HubConfiguration
 * selects the parameterless SignalR call.
 */
using Castle.Windsor;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

using Owin;

namespace Silhouette.M2.Api.Infrastructure
{
    public static class CameraApiConfiguration
    {
        public static void ConfigureSignalR(this IAppBuilder app, IWindsorContainer container)
        {
            ConfigureSignalR(app, container, null);
        }

        public static void ConfigureSignalR(this IAppBuilder app, IWindsorContainer container, HubConfiguration hubConfiguration)
        {
            // Replacing the activator lets hubs that need constructor arguments, such as
            // WebsiteHub, be built by the container.
            GlobalHost.DependencyResolver.Register(typeof(IHubActivator), () => new GaltetecHubActivator(container));
            if (hubConfiguration == null)
            {
                app.MapSignalR();
            }
            else
            {
                app.MapSignalR(hubConfiguration);
            }
        }

        public static void RunSignalrRWithoutMappedUrl(this IAppBuilder app, IWindsorContainer container)
        {
            RunSignalrRWithoutMappedUrl(app, container, null);
        }

        public static void RunSignalrRWithoutMappedUrl(this IAppBuilder app, IWindsorContainer container, HubConfiguration hubConfiguration)
        {
            // The activator is registered the same way as in ConfigureSignalR, so either entry
            // point resolves hubs from the container.
            GlobalHost.DependencyResolver.Register(typeof(IHubActivator), () => new GaltetecHubActivator(container));
            if (hubConfiguration == null)
            {
                app.RunSignalR();
            }
            else
            {
                app.RunSignalR(hubConfiguration);
            }
        }
    }
}
