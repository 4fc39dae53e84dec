/*
 * A Windsor installer that wires up the camera API. Web API controllers and the two SignalR hubs
 * are transient, while the session, state, SDR and star-connection services use one shared
 * instance each. The ApplicationType passed to the constructor is fixed at install time. It is
 * exposed through a resolver instance and also decides which browser session manager is
 * registered. The two hub contexts are built by factory methods that fetch SignalR's hub context
 * from GlobalHost when they are first resolved.
 */
using System.Web.Http;

using Castle.Windsor;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;

using Microsoft.AspNet.SignalR;

using Silhouette.M2.Api.CameraUpgrade;
using Silhouette.M2.Api.Controllers;
using Silhouette.M2.Api.Services;
using Silhouette.M2.Api.SignalR;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.Infrastructure
{
    public class CameraApiInstaller : IWindsorInstaller
    {
        private readonly ApplicationType applicationType;

        public CameraApiInstaller(ApplicationType applicationType)
        {
            this.applicationType = applicationType;
        }

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Every ApiController subclass in this assembly is registered as transient, so each
            // request gets a new controller.
            container.Register(
                Classes
                    .FromThisAssembly()
                    .BasedOn<ApiController>()
                    .LifestyleTransient());

            // Hubs are transient because SignalR asks the activator for a new hub instance for
            // each invocation.
            container.Register(
                Component
                    .For<WebsiteHub>()
                    .LifestyleTransient());

            container.Register(
                Component
                    .For<StarHub>()
                    .LifestyleTransient());

            // No lifestyle is given here or on several registrations below, so Windsor's default
            // singleton applies. BrowserStateCache and the session managers therefore keep one
            // shared dictionary or connection for the whole process.
            container.Register(
                Component.For<ICameraUpgradeManager>()
                    .ImplementedBy<CameraUpgradeManager>()
            );

            container.Register(
                Component
                    .For<IApplicationTypeResolver>()
                    .Instance(new ApplicationTypeResolver(applicationType))
                    .LifestyleSingleton());

            container.Register(
                Component
                    .For<IBrowserStateCache>()
                    .ImplementedBy<BrowserStateCache>());

            // Transient, so each consumer gets its own timer. BrowserSessionManager starts the one
            // it receives.
            container.Register(
                Component
                    .For<ITimer>()
                    .ImplementedBy<BrowserSessionCleanupTimer>()
                    .LifestyleTransient());

            // USB-connected setups track a single current browser connection. Other setups map
            // each session to its connection and send unpair notices only after a grace period.
            if (applicationType.ConnectedByUsb())
            {
                container.Register(
                    Component
                        .For<IBrowserSessionManager>()
                        .ImplementedBy<BrowserSessionManagerUsb>());
            }
            else
            {
                container.Register(
                    Component
                        .For<IBrowserSessionManager>()
                        .ImplementedBy<BrowserSessionManager>());
            }

            // The factory resolves the session manager from the same container, so WebsiteContext
            // receives whichever implementation was chosen above.
            container.Register(
                Component.For<IWebsiteContext>()
                    .UsingFactoryMethod<WebsiteContext>(() =>
                    {
                        var browserSessionManager = container.Resolve<IBrowserSessionManager>();
                        return new WebsiteContext(GlobalHost.ConnectionManager.GetHubContext<WebsiteHub>(), browserSessionManager);
                    }));

            container.Register(
                Component.For<IStarContext>()
                    .UsingFactoryMethod(() => { return new StarContext(GlobalHost.ConnectionManager.GetHubContext<Silhouette.M2.Api.SignalR.StarHub>()); }));

            container.Register(
                Component
                    .For<ISdrService>()
                    .ImplementedBy<SdrService>()
                    .LifestyleSingleton());

            container.Register(
                Component
                    .For<IStarConnectionManager>()
                    .ImplementedBy<StarConnectionManager>()
                    .LifestyleSingleton());
        }
    }
}
