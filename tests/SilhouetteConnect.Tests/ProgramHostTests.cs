using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Castle.Windsor;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure;
using Silhouette.Connect.Initialization;
using Silhouette.M2.Api.SignalR;
using Silhouette.M2.Models;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// What the program serves while it runs: its own Startup, on the program's own container, started the way
    /// Program.RunApplication starts it (WebApp.Start), here on 127.0.0.1 at a free port.
    /// </summary>
    public sealed class ProgramHost : IDisposable
    {
        private readonly IDisposable host;

        public ProgramHost()
        {
            // Program's container is a non-public static property, so it is set by reflection
            // before WebApp.Start, and anything reading it while the host runs sees this
            // container.
            Container = ContainerInitialization.CreateAndRegister();
            typeof(Program).GetProperty("WindsorContainer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Container);

            // The web root gets a known index.html and a JSON file, written over any earlier
            // copies, so bodies and content types can be checked exactly.
            Directory.CreateDirectory(DirectoryManager.WebRootFolder);
            File.WriteAllText(Path.Combine(DirectoryManager.WebRootFolder, "index.html"), "<html>web root</html>");
            File.WriteAllText(Path.Combine(DirectoryManager.WebRootFolder, "settings.json"), "{\"a\":1}");

            // FreePort releases the port before returning, so the host binds it afresh here.
            BaseAddress = $"http://127.0.0.1:{FreePort()}/";
            host = WebApp.Start<Startup>(BaseAddress);
            Http = new HttpClient { BaseAddress = new Uri(BaseAddress) };
        }

        public string BaseAddress { get; }

        public IWindsorContainer Container { get; }

        public HttpClient Http { get; }

        /// <summary>
        /// The client goes first, then the host, and the container last, once the host started on
        /// it has stopped.
        /// </summary>
        public void Dispose()
        {
            Http.Dispose();
            host.Dispose();
            Container.Dispose();
        }

        /// <summary>
        /// Binding port 0 lets the system pick an unused loopback port; the listener is stopped at
        /// once so the caller can bind the port.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// One ProgramHost is shared by every test in this class, so they all use the same port, web
    /// root and container.
    /// </summary>
    public class ProgramHostTests : IClassFixture<ProgramHost>
    {
        private readonly ProgramHost host;

        public ProgramHostTests(ProgramHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task Web_root_is_served_with_index_html_never_cached_and_json_as_json()
        {
            using (var index = await host.Http.GetAsync(""))
            {
                Assert.Equal(HttpStatusCode.OK, index.StatusCode);
                Assert.Equal("<html>web root</html>", await index.Content.ReadAsStringAsync());
                // Only index.html carries no-cache; other files such as settings.json are sent
                // without a Cache-Control header.
                Assert.True(index.Headers.CacheControl.NoCache);
            }

            using (var json = await host.Http.GetAsync("settings.json"))
            {
                Assert.Equal(HttpStatusCode.OK, json.StatusCode);
                Assert.Equal("application/json", json.Content.Headers.ContentType.MediaType);
                Assert.Null(json.Headers.CacheControl);
            }

            using (var missing = await host.Http.GetAsync("nothing-here.html"))
            {
                Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            }
        }

        [Fact]
        public async Task Api_requests_under_api_reach_the_api_controllers_by_version()
        {
            using (var ping = await host.Http.GetAsync("api/v4/ping"))
            {
                Assert.Equal(HttpStatusCode.OK, ping.StatusCode);
                // Version 4 is the only version the ping reports; a version with no controllers is
                // answered with 400.
                Assert.Equal("4.0", ping.Headers.GetValues("api-supported-versions").Single());
            }

            using (var unknownVersion = await host.Http.GetAsync("api/v9/ping"))
            {
                Assert.Equal(HttpStatusCode.BadRequest, unknownVersion.StatusCode);
            }
        }

        [Fact]
        public async Task Camera_api_requests_under_api_reach_the_camera_controllers()
        {
            // The program's camera link is the USB cable: a camera is answered once the web page is open, that is
            // connected to the website hub under the wired session.
            using (var page = new HubConnection(host.BaseAddress, new Dictionary<string, string> { { "s", WiredSessionId.Value } }))
            {
                // Proxies must be created before Start, or the connection opens without the hub.
                page.CreateHubProxy("central");
                await StartWithin(page, TimeSpan.FromSeconds(20));

                using (var ping = await host.Http.GetAsync("api/Ping"))
                {
                    Assert.Equal(HttpStatusCode.OK, ping.StatusCode);
                    // Compared as ints because the JSON holds the enum's number.
                    Assert.Equal((int)ApplicationType.Connect, (int)JObject.Parse(await ping.Content.ReadAsStringAsync())["applicationType"]);
                }

                page.Stop(TimeSpan.FromSeconds(10));
            }
        }

        [Fact]
        public void A_second_start_on_the_port_in_use_fails_as_Program_reads_a_port_conflict()
        {
            // Program.RunApplication turns exactly this into its port conflict, which shows the in-use view.
            var failure = Assert.Throws<TargetInvocationException>(() => WebApp.Start<Startup>(host.BaseAddress));

            // WebApp.Start wraps the listener's failure in a TargetInvocationException; this error
            // code is the one Program.RunApplication reads as a port conflict.
            Assert.Equal(183, Assert.IsType<HttpListenerException>(failure.InnerException).ErrorCode);
        }

        [Fact]
        public async Task SignalR_endpoint_takes_connections_to_the_camera_hub()
        {
            using (var connection = new HubConnection(host.BaseAddress + "signalr"))
            {
                connection.CreateHubProxy("WirelessStarHub");
                // Server-sent events is used instead of letting the client choose a transport.
                await StartWithin(connection, TimeSpan.FromSeconds(20), new ServerSentEventsTransport());

                Assert.Equal(ConnectionState.Connected, connection.State);
                connection.Stop(TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// Fails the test if Start has not finished within the timeout, rather than awaiting a
        /// connection that never opens.
        /// </summary>
        private static async Task StartWithin(HubConnection connection, TimeSpan timeout, IClientTransport transport = null)
        {
            var start = transport == null ? connection.Start() : connection.Start(transport);
            // WhenAny gives the task that finished first; it must be the start, not the delay.
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(timeout)));
            // Awaited again so a failed start throws its own exception.
            await start;
        }
    }
}
