using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Microsoft.Owin.Hosting;
using Owin;
using Silhouette.M2.Api.Infrastructure;
using Silhouette.M2.Api.SignalR;
using Silhouette.M2.Models;
using Xunit;

namespace Silhouette.M2.Api.Tests
{
    /// <summary>
    /// The camera API as the program serves it: the container from CameraApiInstaller, Web API under /api and
    /// the hubs through CameraApiConfiguration.ConfigureSignalR, on 127.0.0.1 at a free port. The database
    /// behind IM2APIPersistence and the signed-in user are test doubles.
    /// </summary>
    public sealed class CameraApiServer : IDisposable
    {
        private readonly IDisposable host;

        public CameraApiServer()
        {
            Persistence = new InMemoryPersistence();
            Container = new WindsorContainer();
            // The test doubles for persistence and the signed-in user are registered after the
            // installer.
            Container.Install(new CameraApiInstaller(ApplicationType.Connect));
            Container.Register(
                Component.For<IM2APIPersistence>().Instance(Persistence),
                Component.For<IGetUserFromContext>().Instance(new QueryStringUser()));

            // A fresh port per server lets separate test runs on one machine each start a server.
            BaseAddress = $"http://127.0.0.1:{FreePort()}/";
            host = WebApp.Start(BaseAddress, app =>
            {
                var configuration = new HttpConfiguration();
                configuration.MapHttpAttributeRoutes();
                // Controllers come from the container, so they get the doubles registered above.
                configuration.Services.Replace(typeof(IHttpControllerActivator), new WindsorControllerActivator(Container));
                // Map moves /api into PathBase, so Web API matches its routes without that
                // segment.
                app.Map("/api", api => api.UseWebApi(configuration));
                // The hubs are configured on the root app, outside /api, as the cameras and
                // browsers connect there.
                app.ConfigureSignalR(Container);
            });
            Http = new HttpClient { BaseAddress = new Uri(BaseAddress) };
        }

        public string BaseAddress { get; }

        public IWindsorContainer Container { get; }

        public InMemoryPersistence Persistence { get; }

        public HttpClient Http { get; }

        public void Dispose()
        {
            // The client is disposed before the host stops.
            Http.Dispose();
            host.Dispose();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private sealed class WindsorControllerActivator : IHttpControllerActivator
        {
            private readonly IWindsorContainer container;

            public WindsorControllerActivator(IWindsorContainer container)
            {
                this.container = container;
            }

            public IHttpController Create(HttpRequestMessage request, HttpControllerDescriptor controllerDescriptor, Type controllerType)
            {
                var controller = (IHttpController)container.Resolve(controllerType);
                // Windsor keeps tracking the controllers it creates until they are released.
                // Releasing on request disposal frees each controller after its response.
                request.RegisterForDispose(new Release(() => container.Release(controller)));
                return controller;
            }

            private sealed class Release : IDisposable
            {
                private readonly Action release;

                public Release(Action release)
                {
                    this.release = release;
                }

                public void Dispose()
                {
                    release();
                }
            }
        }
    }

    /// <summary>
    /// xUnit shares one server across every class in this collection and runs those tests one at a
    /// time, so shared Persistence state is never touched concurrently.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class CameraApiCollection : ICollectionFixture<CameraApiServer>
    {
        public const string Name = "camera API";
    }
}
