using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.Windsor;
using Silhouette.Api.Config;
using Silhouette.Api.Infrastructure;
using Silhouette.M2.Api.Infrastructure;
using Silhouette.M2.Models;
using Silhouette.Shared.Infrastructure;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The API as the program serves it, in memory through Web API's own HttpServer: the
    /// program's installers and static hooks, its HttpConfiguration (exception logger, Windsor
    /// composition root) and the API's routing and versioning setup. What the program's own
    /// installer and sign-in middleware give is stood in for here: the application settings, and
    /// a principal built from the test's "X-Test-Claims" header.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        public const string OpenIdConnectAuthority = "http://127.0.0.1:5001/";

        private readonly HttpServer server;

        public ApiServer()
        {
            Container = new WindsorContainer();
            Container.Kernel.Resolver.AddSubResolver(new CollectionResolver(Container.Kernel, allowEmptyCollections: true));
            Container.Install(new CameraApiInstaller(ApplicationType.Connect));
            Container.Install(new SilhouetteSharedInstaller());
            Container.Install(new SilhouetteApiInstaller());
            Container.Register(Component.For<IApplicationSettings>().Instance(new TestApplicationSettings()));

            var configuration = new HttpConfiguration();
            configuration.Services.Add(typeof(IExceptionLogger), new UnhandledExceptionLogger());
            configuration.Services.Replace(typeof(IHttpControllerActivator), new WindsorCompositionRoot(Container));
            configuration.MessageHandlers.Add(new TestSignIn());
            SilhouetteApiConfiguration.Register(configuration);
            configuration.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            configuration.EnsureInitialized();

            server = new HttpServer(configuration);
            Http = new HttpClient(server) { BaseAddress = new Uri("http://localhost/") };
        }

        public IWindsorContainer Container { get; }

        public HttpClient Http { get; }

        /// <summary>A request signed in with the given claims ("type=value").</summary>
        public static HttpRequestMessage Request(HttpMethod method, string uri, params string[] claims)
        {
            var request = new HttpRequestMessage(method, uri);
            if (claims.Length > 0)
            {
                request.Headers.Add(TestSignIn.Header, string.Join(";", claims));
            }
            return request;
        }

        public void Dispose()
        {
            Http.Dispose();
            server.Dispose();
            Container.Dispose();
        }

        private sealed class TestSignIn : DelegatingHandler
        {
            public const string Header = "X-Test-Claims";

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.Headers.TryGetValues(Header, out var values))
                {
                    var claims = values.SelectMany(v => v.Split(';'))
                        .Select(c => c.Split(new[] { '=' }, 2))
                        .Select(c => new Claim(c[0], c[1]));
                    var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "Test"));
                    request.GetRequestContext().Principal = principal;
                    Thread.CurrentPrincipal = principal;
                }
                return base.SendAsync(request, cancellationToken);
            }
        }

        private sealed class TestApplicationSettings : IApplicationSettings
        {
            public SilhouetteApplication ApplicationMode => SilhouetteApplication.SilhouetteConnectStandalone;
            public string SupportStatement => string.Empty;
            public Task<string> GetOpenIdConnectAuthorityAsync() => Task.FromResult(OpenIdConnectAuthority);
            public string GetAssessmentReportTemplateFilename(Guid reportTemplateId) => throw new NotSupportedException();
            public string GetEmailTemplatePath(string fileName) => throw new NotSupportedException();
            public string GetEmailAttachmentDirectory() => throw new NotSupportedException();
            public string GetClinicalExportDirectory() => throw new NotSupportedException();
            public string GetConnectSyncDatabaseArchiveDirectory() => throw new NotSupportedException();
            public int MaximumAgeOfExportedDataInDays => 0;
            public int DaysToKeepArchivedConnectDatabases => 0;
            public string DateFormat => "yyyy-MM-dd";
            public int JpegQuality => 90;
        }
    }

    [CollectionDefinition(Name)]
    public sealed class ApiCollection : ICollectionFixture<ApiServer>
    {
        public const string Name = "API";
    }
}
