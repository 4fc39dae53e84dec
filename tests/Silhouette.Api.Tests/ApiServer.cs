using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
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
using Microsoft.Extensions.DependencyInjection;
using Silhouette.Api.Config;
using Silhouette.Api.Infrastructure;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.M2.Api.Infrastructure;
using Silhouette.M2.Models;
using Silhouette.Shared;
using Silhouette.Shared.Infrastructure;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The API as the program serves it, in memory through Web API's own HttpServer: the
    /// program's installers and static hooks, its HttpConfiguration (exception logger, Windsor
    /// composition root) and the API's routing and versioning setup. What the program's own
    /// installer and sign-in middleware give is stood in for here: the application settings, the
    /// directories, the background job runner, the file system as the program registers it, and a
    /// principal built from the test's "X-Test-Claims" header.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        public const string OpenIdConnectAuthority = "http://127.0.0.1:5001/";

        /// <summary>SQL Server on this machine, at a port where none listens.</summary>
        public const string ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=Silhouette;User ID=test;Password=test;Connect Timeout=1;Pooling=false";

        private readonly HttpServer server;
        private readonly Database database;
        /// <summary>
        /// Kept so Dispose can put back the retriever that was in place before this server.
        /// </summary>
        private readonly Database.DatabaseInstance previousDatabase;

        public ApiServer()
        {
            // The API runs inside SilhouetteConnect.exe, which ApiSettings.IsConnect recognises by the
            // entry assembly's name; under the test host that is set as the program would find it.
            typeof(ApiSettings).GetField("IsConnectField", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Lazy<bool>(() => true));

            Container = new WindsorContainer();
            // Dependencies on collections of a service resolve to an empty collection when nothing
            // is registered for it, instead of failing to resolve.
            Container.Kernel.Resolver.AddSubResolver(new CollectionResolver(Container.Kernel, allowEmptyCollections: true));
            Container.Install(new CameraApiInstaller(ApplicationType.Connect));
            Container.Install(new SilhouetteSharedInstaller());
            Container.Install(new SilhouetteApiInstaller());
            Container.Register(Component.For<IApplicationSettings>().Instance(new TestApplicationSettings()));
            Container.Register(Component.For<IBackgroundJobRunner>().Instance(JobRunner));
            Container.Register(Component.For<System.IO.Abstractions.IFileSystem>().ImplementedBy<System.IO.Abstractions.FileSystem>());
            Container.Register(Component.For<IDirectoryManager>().Instance(new TestDirectoryManager(DataDirectory)));
            Container.Register(Component.For<Silhouette.DataAccess.Framework.IScanDataRecordRepository>().Instance(new FileSystemImageAccess(DataDirectory).ScanDataRecord));
            // An explicit name, because Windsor names a component after its implementation type
            // and refuses a second component with the same name.
            Container.Register(Component.For<Silhouette.Api.Authorization.IAuthorizationUpdateHandler>().ImplementedBy<Silhouette.Api.Authorization.NoAuthorizationUpdatesHandler>().Named("Test." + nameof(Silhouette.Api.Authorization.NoAuthorizationUpdatesHandler)));
            // Taken from Microsoft.Extensions' AddHttpClient and handed to Windsor as a ready
            // instance.
            Container.Register(Component.For<System.Net.Http.IHttpClientFactory>().Instance(new ServiceCollection().AddHttpClient().BuildServiceProvider().GetService<System.Net.Http.IHttpClientFactory>()));
            Container.Register(Component.For<Silhouette.DataAccess.Audit.IAuditLogActionClientDetails>().Instance(new NoClientDetails()));
            Container.Register(Component.For<Silhouette.Api.Reports.IReportCreator>().Instance(new NoReports()));
            Container.Register(Component.For<IConnectSettings>().Instance(new NoSync()));

            // The program's database, built as the program builds it, on SQL Server at a port of
            // this machine where none listens: a job that reaches the data access ends in SQL
            // Server's connection error.
            previousDatabase = Database.DatabaseInstanceRetriever;
            database = ServerDatabaseFactory.Create(ConnectionString, Path.Combine(DataDirectory, "images"), () => false);
            // The retriever is static: while this server lives, all code in the process that asks
            // Database for its instance gets this one.
            Database.DatabaseInstanceRetriever = () => database;

            // The program's static hooks, as its ContainerInitialization sets them.
            Silhouette.Api.Security.Authorization.AuthorizeLicensedResource.GetLicenseService = () => Container.Resolve<Silhouette.DataAccess.ILicenseService>();
            // These hooks resolve from Container on every call, so they work only while the
            // container is alive.
            Silhouette.Api.Authorization.AuthorizationService.GetAuthorizationService = () => Container.Resolve<Silhouette.Api.Authorization.IAuthorizationService>();
            Silhouette.Api.ClinicalExport.ClinicalExportDeleteFileAttribute.GetClinicalExportService = () => Container.Resolve<Silhouette.Api.ClinicalExport.IClinicalExportService>();

            var configuration = new HttpConfiguration();
            // IExceptionLogger takes several services, so Add; the controller activator is a
            // single service, so Replace, and Windsor creates the controllers.
            configuration.Services.Add(typeof(IExceptionLogger), new UnhandledExceptionLogger());
            configuration.Services.Replace(typeof(IHttpControllerActivator), new WindsorCompositionRoot(Container));
            // Handlers run in the order they were added; added before Register, TestSignIn runs
            // first and sets the principal before any handler the API's registration adds.
            configuration.MessageHandlers.Add(new TestSignIn());
            SilhouetteApiConfiguration.Register(configuration);
            // Set after Register so error details are always in responses, whatever Register
            // chose; tests can read exception messages from bodies.
            configuration.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            // Must come after every change to the configuration, so routes are in place before the
            // first request.
            configuration.EnsureInitialized();

            server = new HttpServer(configuration);
            // Requests go through the Web API pipeline in memory, with no socket; the host in
            // BaseAddress is never resolved.
            Http = new HttpClient(server) { BaseAddress = new Uri("http://localhost/") };
        }

        public IWindsorContainer Container { get; }

        /// <summary>This run's own folder for the files the API writes.</summary>
        public string DataDirectory { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Silhouette.Api.Tests", Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>The jobs the API queued, instead of the program's background job runner.</summary>
        public RecordingJobRunner JobRunner { get; } = new RecordingJobRunner();

        public HttpClient Http { get; }

        /// <summary>A request signed in with the given claims ("type=value").</summary>
        public static HttpRequestMessage Request(HttpMethod method, string uri, params string[] claims)
        {
            var request = new HttpRequestMessage(method, uri);
            // Without claims no header is sent, so TestSignIn sets no principal and the call is
            // anonymous.
            if (claims.Length > 0)
            {
                // Claims are joined with ';', so a claim value cannot hold ';'. Each is split at
                // its first '=', so a value may hold '='.
                request.Headers.Add(TestSignIn.Header, string.Join(";", claims));
            }
            return request;
        }

        public void Dispose()
        {
            // Client, server and container go before the database. The retriever is restored
            // before the database is disposed, and the folder is deleted last.
            Http.Dispose();
            server.Dispose();
            Container.Dispose();
            Database.DatabaseInstanceRetriever = previousDatabase;
            database.Dispose();
            Directory.Delete(DataDirectory, true);
        }

        private sealed class TestSignIn : DelegatingHandler
        {
            public const string Header = "X-Test-Claims";

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // A claim with no '=' throws IndexOutOfRangeException when c[1] is read.
                if (request.Headers.TryGetValues(Header, out var values))
                {
                    var claims = values.SelectMany(v => v.Split(';'))
                        .Select(c => c.Split(new[] { '=' }, 2))
                        .Select(c => new Claim(c[0], c[1]));
                    // A non-empty authentication type makes the identity count as authenticated.
                    var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "Test"));
                    request.GetRequestContext().Principal = principal;
                    // Also set on the thread, for code that reads Thread.CurrentPrincipal instead
                    // of the request context.
                    Thread.CurrentPrincipal = principal;
                }
                return base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// Paths under this run's folder where the tests need them; the rest throw
        /// NotSupportedException, so a test that reaches one fails plainly.
        /// </summary>
        private sealed class TestDirectoryManager : IDirectoryManager
        {
            private readonly string root;

            public TestDirectoryManager(string root)
            {
                this.root = root;
            }

            public string GetSupportStatementTextPath() => Path.Combine(root, "SupportStatement.txt");
            public string GetSettingsDirectory() => root;
            public string GetSdrPath(string filename) => throw new NotSupportedException();
            public string GetCustomerLogoPath() => throw new NotSupportedException();
            public string GetCustomFilePath(string filename) => Path.Combine(root, filename);
            public string GetCabInstallPath(string cabName) => throw new NotSupportedException();
            public string GetImagePath(string imageFullName) => Path.Combine(root, imageFullName);
            public string GetEmailTemplatePath(string fileName) => throw new NotSupportedException();
            public string GetAssessmentReportTemplatePath(Guid reportTemplateId) => throw new NotSupportedException();
            public string GetCustomCoverTemplatePath() => throw new NotSupportedException();
            public string GetClinicalExportDirectory() => throw new NotSupportedException();
            public string GetClinicalImagesDirectory() => throw new NotSupportedException();
            public string GetReportTemplateDirectory() => throw new NotSupportedException();
            public string GetFileNotesDirectory() => throw new NotSupportedException();
            public string GetAttributeFilePath(string fileName) => throw new NotSupportedException();
            public string GetAttributeFileDirectory(string fileName) => throw new NotSupportedException();
            public string GetProgressNotesDirectory() => throw new NotSupportedException();
            public string GetProgressNoteFilePath(Guid revisionId) => throw new NotSupportedException();
            public string GetOutlineModelDirectory() => throw new NotSupportedException();
            public string GetDashboardsDirectory() => throw new NotSupportedException();
            public string GetOutlineModelFilePath(string fileName) => throw new NotSupportedException();
        }

        /// <summary>
        /// Fixed settings; members the tests do not reach throw NotSupportedException.
        /// </summary>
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

    /// <summary>The program's audit client details (its host name and user) are not part of these jobs.</summary>
    internal sealed class NoClientDetails : Silhouette.DataAccess.Audit.IAuditLogActionClientDetails
    {
        public void SetClientDetails(Silhouette.DataAccess.Domain.AuditLogAction action)
        {
        }
    }

    /// <summary>The program's machine settings, with synchronisation off.</summary>
    internal sealed class NoSync : IConnectSettings
    {
        public bool SyncEnabled => false;
        public string SyncUrl => null;
    }

    /// <summary>The program's report creator (018) is not part of these jobs.</summary>
    internal sealed class NoReports : Silhouette.Api.Reports.IReportCreator
    {
        public Silhouette.Api.Reports.PdfReportDto Create(Silhouette.DataAccess.Domain.Series series) => throw new NotSupportedException();
        public Silhouette.Api.Reports.PdfReportDto Create(Guid seriesId) => throw new NotSupportedException();
    }

    public sealed class RecordingJobRunner : IBackgroundJobRunner
    {
        public List<LambdaExpression> Jobs { get; } = new List<LambdaExpression>();

        public string Enqueue<T>(Expression<Func<T, Task>> methodCall)
        {
            Jobs.Add(methodCall);
            // Ids are the job's 1-based position as text: "1", "2" and so on. Delete never removes
            // a job.
            return Jobs.Count.ToString();
        }

        public string Enqueue<T>(Expression<Action<T>> methodCall)
        {
            Jobs.Add(methodCall);
            return Jobs.Count.ToString();
        }

        public bool Delete(string jobId) => false;
    }

    /// <summary>
    /// Every test class marked with this collection shares one ApiServer, and xUnit does not run
    /// tests of one collection in parallel, which the static hooks and database retriever set by
    /// ApiServer rely on.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class ApiCollection : ICollectionFixture<ApiServer>
    {
        public const string Name = "API";
    }
}
