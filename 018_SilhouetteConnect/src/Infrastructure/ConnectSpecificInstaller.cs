/*
 * Registers the Connect application's services, views and Web API controllers into a Castle
 * Windsor container, and also gives SignalR's global dependency resolver a configured JSON
 * serializer. Install adds the typed-factory facility first, because every interface registered
 * with AsFactory gets its implementation generated by that facility. Lifestyles are mixed:
 * registrations with no lifestyle call take Windsor's default singleton, and the others are marked
 * transient, singleton or scoped. IAuthenticationManager and IDatabaseInstanceManager each have
 * two implementations, and handler selectors added to the kernel take part in choosing between
 * them at resolve time. The public static GetConnectHubContext delegate is read when the sync
 * progress reporter is first built, not during Install.
 */
using System;
using System.Net.Http;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using MartinCostello.SqlLocalDb;
using Microsoft.AspNet.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Newtonsoft.Json;
using RazorEngine;
using Silhouette.Api;
using Silhouette.Api.Admin.License;
using Silhouette.Api.Authorization;
using Silhouette.Api.ClinicalExport;
using Silhouette.Api.Config;
using Silhouette.Api.Reports;
using Silhouette.Common.EventAggregation;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Authentication.Standalone;
using Silhouette.Connect.Authentication.Standalone.Model;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Initialization;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.Connect.Infrastructure.Logging;
using Silhouette.Connect.Services;
using Silhouette.Connect.Services.UDI;
using Silhouette.Connect.Sync;
using Silhouette.Connect.Sync.SoapServices;
using Silhouette.Connect.UI;
using Silhouette.Connect.UI.Views;
using Silhouette.Connect.UI.Views.ApplicationStartup;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Repositories;
using Silhouette.Licensing;
using Silhouette.M2.Api;
using Silhouette.Shared;
using Silhouette.Shared.Diagnostics;
using Silhouette.Shared.Settings;
using Silhouette.Shared.UDI;
using IServiceProvider = System.IServiceProvider;

namespace Silhouette.Connect.Infrastructure
{
    /// <summary>
    /// Installer Instances for Windsor WindsorContainer.
    /// </summary>
    /// <seealso cref="IWindsorInstaller" />
    public class ConnectSpecificInstaller : IWindsorInstaller
    {
        /// <summary>
        /// GetHubContext.
        /// </summary>
        public static Func<IHubContext> GetConnectHubContext = () => GlobalHost.ConnectionManager.GetHubContext<ConnectHub>();

        /// <summary>
        /// Performs the installation in the <see cref="T:Castle.Windsor.IWindsorContainer" />.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="store">The configuration store.</param>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // This must run before the AsFactory registrations below; without the facility Windsor
            // cannot build an implementation for a factory interface such as
            // IConnectDirectoryManagerFactory.
            container.Kernel.AddFacility<TypedFactoryFacility>();

            //// Connect specific components
            container.Register(
                Classes.FromThisAssembly()
                    .BasedOn<System.Web.Http.ApiController>()
                    .LifestyleTransient());

            // The component is transient, so the factory method reads
            // MachineSettings.Instance.LocalDbSettings again on every resolve, and callers get
            // whatever settings object the singleton holds at that moment rather than one captured
            // at startup.
            container.Register(
                Component.For<ILocalDbSettings>()
                    .LifestyleTransient()
                    .UsingFactoryMethod((() => MachineSettings.Instance.LocalDbSettings)));

            // No lifestyle is given, so Windsor's default singleton applies and every consumer
            // shares one ConnectServiceProvider.
            container.Register(
                Component.For<IConnectServiceProvider>().ImplementedBy<ConnectServiceProvider>()
            );

            // Through the factory method, IConnectSettings is the MachineSettings.Instance object
            // itself, fetched again on each resolve; the container never constructs it.
            container.Register(
                Component.For<IConnectSettings>()
                    .LifestyleTransient()
                    .UsingFactoryMethod(() => MachineSettings.Instance));

            // One DirectoryManager registration serves both IDirectoryManager and
            // IConnectDirectoryManager, and because it is transient each resolve of either
            // interface yields a new instance.
            container.Register(
                Component.For<IDirectoryManager, IConnectDirectoryManager>()
                    .ImplementedBy<DirectoryManager>()
                    .LifestyleTransient());

            // Windsor generates this factory's implementation, and the transient lifestyle means a
            // new factory proxy is made for each resolve.
            container.Register(
                Component.For<IConnectDirectoryManagerFactory>()
                    .AsFactory()
                    .LifestyleTransient());

            container.Register(
                Component.For<ISqlExpressToLocalDbMigrator>().ImplementedBy<SqlExpressToLocalDbMigrator>()
                    .LifestyleTransient());


            // This generated factory, like the settings repository, file system and application
            // settings after it, has no explicit lifestyle and so is a default singleton.
            container.Register(Component.For<IOrganisationSettingsFactory>()
                .AsFactory());

            container.Register(Component.For<ISettingsFileRepository>()
                .ImplementedBy<SettingsFileRepository>());

            // Binds the System.IO.Abstractions file-system interface to its real implementation,
            // which acts on the actual disk.
            container.Register(Component.For<System.IO.Abstractions.IFileSystem>()
                .ImplementedBy<System.IO.Abstractions.FileSystem>());

            container.Register(Component.For<IApplicationSettings>()
                .ImplementedBy<ApplicationSettings>());

            // The scan data records in the client database's image folder, as ConnectDatabaseCreator's database
            // keeps them; built from the folder, since the views that need one are made before any database is open.
            container.Register(Component.For<Silhouette.DataAccess.Framework.IScanDataRecordRepository>()
                .UsingFactoryMethod(kernel => new Silhouette.DataAccess.Framework.FileSystemImageAccess(kernel.Resolve<IConnectDirectoryManager>().GetClinicalImagesDirectory()).ScanDataRecord)
                .LifestyleTransient());

            container.Register(Component.For<IReportCreator>()
                .ImplementedBy<ReportCreator>()
                .LifestyleTransient());

            container.Register(Component.For<IM2APIPersistence>()
                .ImplementedBy<ConnectSilhouette2ApiPersistence>()
                .LifestyleTransient());

            container.Register(Component.For<IMessageBoxService>()
                .ImplementedBy<MessageBoxService>());

            // The factory method builds ConnectLicenseProvider by hand, with its own new
            // DirectoryManager and progress monitor, instead of resolving them, so those two
            // objects bypass the container's registrations; under the default singleton lifestyle
            // this happens once, on first resolve.
            container.Register(
                Component.For<ILicenseProviderServiceHost>()
                    .UsingFactoryMethod(() => new ConnectLicenseProvider(new LicenseAsyncProcessProgressMonitor(), new DirectoryManager(null, DirectoryManagerMode.MachineSettingsValue))));

            container.Register(
                Component.For<ILicenseServiceConfiguration>()
                    .ImplementedBy<ConnectLicenseServiceConfiguration>());

            container.Register(
                Component.For<IWoundLabeler>()
                    .ImplementedBy<SyncAwareWoundLabeler>());

            // Singleton, so every consumer shares one ProcessProxy.
            container.Register(
                Component.For<IProcessProxy>()
                    .ImplementedBy<ProcessProxy>()
                    .LifestyleSingleton());

            container.Register(
                Component.For<IBackgroundJobRunner>()
                    .ImplementedBy<ConnectBackgroundJobRunner>());
            container.Register(
                Component.For<IClientDatabaseMaintenanceFactory>()
                    .ImplementedBy<ClientDatabaseMaintenanceFactory>()
                    .LifestyleTransient());

            // UI specific components
            container.Register(
                Component.For<StartupView>());

            // Like StartupView and LoginView, ShellForm is registered as its own concrete type on
            // the default singleton lifestyle, so every resolve returns the same form instance.
            container.Register(Component.For<ShellForm>());

            container.Register(Component.For<LoginView>());

            container.Register(
                Component.For<ILoginViewFactory>().AsFactory());

            container.Register(
                Component.For<IClinicalDataHelper>()
                    .ImplementedBy<ClinicalDataHelper>()
                    .LifestyleTransient());

            //// Non UI specific components

            // (re)initialization components
            container.Register(
                Component.For<IDatabaseInitialization>()
                    .ImplementedBy<DatabaseInitialization>()
                    .LifestyleTransient()
                );
            container.Register(
                Component.For<ISanityChecks>()
                    .ImplementedBy<SanityChecks>()
                    .LifestyleTransient()
                );

            container.Register(
                Component.For<IDatabaseBackupUtility>()
                    .ImplementedBy<DatabaseBackupUtility>()
                    .LifestyleTransient()
            );

            container.Register(
                Component.For<IDataAccessLayerInitialization>()
                    .ImplementedBy<DataAccessLayerInitialization>()
                    .LifestyleTransient());

            // The delegate is invoked inside the factory method, so it runs when
            // ISynchronisationProgressReporter is first resolved. Because the field is public and
            // assignable, replacing it before that first resolve changes which hub context the
            // reporter gets; under the default singleton lifestyle, later replacements have no
            // effect on the reporter.
            container.Register(
                Component.For<ISynchronisationProgressReporter>()
                    .UsingFactoryMethod(() => new SignalRSynchronisationProgressReporter(GetConnectHubContext())));

            container.Register(
                Component.For<IMissingFileHelper>()
                    .ImplementedBy<MissingFileHelper>()
                    .LifestyleTransient());

            // The sync services from here to IDatabaseSynchroniserV2 are transient, while the web
            // client factory among them is a singleton shared by all.
            container.Register(
                Component.For<ISyncLocalService>()
                    .ImplementedBy<SyncLocalService>()
                    .LifestyleTransient());

            container.Register(
                Component.For<ISyncRemoteService>()
                    .ImplementedBy<SyncRemoteService>()
                    .LifestyleTransient());

            container.Register(
                Component.For<ISyncSoapService>()
                    .ImplementedBy<SyncSoapService>()
                    .LifestyleTransient());

            container.Register(
                Component.For<ISyncConnectionDetailsProvider>()
                    .ImplementedBy<SyncConnectionDetailsProvider>()
                    .LifestyleTransient());

            container.Register(
                Component.For<ISynchronisationWebClientFactory>()
                    .ImplementedBy<SynchronisationWebClientFactory>()
                    .LifestyleSingleton());

            container.Register(
                Component.For<IDatabaseSynchroniserV2>()
                    .ImplementedBy<DatabaseSynchroniserV2>()
                    .LifestyleTransient());

            container.Register(
                Component.For<ISyncDataFolder>()
                    .ImplementedBy<SyncDataFolder>()
                    .LifestyleTransient());

            // Singleton; any transient component Windsor injects into its constructor is created
            // once along with it and then lives as long as the singleton does.
            container.Register(
                Component.For<ISynchronisationService>()
                    .ImplementedBy<SynchronisationService>()
                    .LifestyleSingleton());

            // One SyncLock, built with a ten-second TimeSpan, is shared by every resolver, so all
            // code that takes ISyncLock works against the same object.
            container.Register(
                Component.For<ISyncLock>()
                    .UsingFactoryMethod(() => new SyncLock(TimeSpan.FromSeconds(10)))
                    .LifestyleSingleton());

            container.Register(Component.For<IDownloadedDatabaseVerifier>().ImplementedBy<DownloadedDatabaseVerifier>()
                .LifestyleTransient());

            // SignalRContractResolver keeps default property names for types from SignalR's own
            // assembly and camel-cases every other type; for example, a Connect type's property
            // ProgressPercent is written as progressPercent, while SignalR's protocol types keep
            // their names unchanged.
            var serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new SignalRContractResolver()
            };

            JsonSerializer serializer = JsonSerializer.Create(serializerSettings);

            // The serializer is registered with SignalR's global resolver, not with Windsor, and
            // the lambda returns the same instance on every request; this registration happens as
            // a side effect each time Install runs.
            GlobalHost.DependencyResolver.Register(typeof(JsonSerializer), () => serializer);

            // Transient, so each resolve yields a new ConnectHub.
            container.Register(
                Component.For<ConnectHub>()
                    .LifestyleTransient());
            container.Register(
                Component.For<IClinicalExportTaskScheduler>()
                    .ImplementedBy<ClinicalExportTaskScheduler>()
                    .LifestyleSingleton());

            container.Register(Component.For<IActivateSilhouetteConnectWindow>()
                .ImplementedBy<ActivateSilhouetteConnectWindow>()
                .LifestyleSingleton());

            container.Register(Component.For<IClientConfigurationService>()
                .ImplementedBy<ClientConfigurationService>()
                .LifestyleSingleton());

            container.Register(Component.For<IAuthenticationClient>()
                .ImplementedBy<AuthenticationClient>()
                .LifestyleSingleton());

            container.Register(Component.For<IStorageProvider>()
                .ImplementedBy<IsolatedStorageProvider>()
                .LifestyleSingleton());

            container.Register(Component.For<ITokenPersistenceService>()
                .ImplementedBy<TokenPersistenceService>()
                .LifestyleSingleton());

            // A separate Microsoft.Extensions.DependencyInjection provider is built only to obtain
            // the IHttpClientFactory that AddHttpClient sets up, and Windsor then forwards to it.
            var serviceProvider = new Microsoft.Extensions.DependencyInjection.ServiceCollection()
                .AddHttpClient()
                .BuildServiceProvider();
            // The factory method queries that provider on first resolve; with the default
            // singleton lifestyle, Windsor hands out that same factory afterwards.
            container.Register(Component.For<IHttpClientFactory>().UsingFactoryMethod(() => serviceProvider.GetService<IHttpClientFactory>()));

            // The aggregator and the dispatcher below are both singletons, so every publisher and
            // subscriber goes through one shared EventAggregator.
            container.Register(Component.For<IEventAggregator>()
                .ImplementedBy<EventAggregator>()
                .LifestyleSingleton());

            container.Register(Component.For<Silhouette.Common.EventAggregation.IDispatcher>()
                .ImplementedBy<ConnectDispatcher>()
                .LifestyleSingleton());

            // With the scoped lifestyle, resolving ConnectDatabaseCreator needs an active Windsor
            // scope; all resolves within one scope share a single instance, and each new scope
            // gets a new one.
            container.Register(
                Component.For<ConnectDatabaseCreator>()
                    .LifestyleScoped());

            container.Register(
                Component.For<IStandaloneWindowsUserService>()
                    .ImplementedBy<StandaloneWindowsUserService>());

            container.Register(
                Component.For<IWindowsIdentityProvider>()
                    .ImplementedBy<WindowsIdentityProvider>());

            // This is the first of two IAuthenticationManager registrations. When the selector
            // gives no opinion, Windsor resolves the first one registered, so this order makes
            // AuthenticationManager the default and AuthenticationManagerStandalone the
            // alternative.
            container.Register(
                Component.For<IAuthenticationManager>()
                    .ImplementedBy<AuthenticationManager>()
                    .LifestyleSingleton());

            container.Register(
                Component.For<IAuthenticationManager>()
                    .ImplementedBy<AuthenticationManagerStandalone>()
                    .LifestyleSingleton());

            // This Windsor-generated factory resolves through the kernel, so its results also pass
            // through the handler selector added below.
            container.Register(
                Component.For<IAuthenticationManagerFactory>()
                    .AsFactory());

            // The explicit name replaces Windsor's default key, which is the implementation's full
            // type name, so another registration of NoAuthorizationUpdatesHandler under its
            // default key would not clash with this one.
            container.Register(Component.For<IAuthorizationUpdateHandler>()
                .ImplementedBy<NoAuthorizationUpdatesHandler>()
                .Named("Connect." + nameof(NoAuthorizationUpdatesHandler))
                .LifestyleSingleton());

            // This is added after both IAuthenticationManager registrations. When that service is
            // resolved, the kernel asks AuthenticationManagerSelector whether it has an opinion,
            // and if so uses the handler it returns instead of the first-registered one.
            container.Kernel.AddHandlerSelector(new AuthenticationManagerSelector());

            // see: https://www.castleproject.org/projects/windsor/documentation/v32/usersguide/dependenciesMultiple.html
            // for how this could be used to select a AuthenticationManager implementation at runtime
            // instead of SelectConnectAuthentication method

            container.Register(Component.For<ISqlLocalDbApi>()
                .ImplementedBy<SqlLocalDbApi>()
                .LifestyleTransient());

            // Two IDatabaseInstanceManager implementations follow, SQL Express first and LocalDb
            // second, so SqlExpressDatabaseInstanceManager is Windsor's default unless the
            // DatabaseInstanceManagerSelector added at the end of Install picks otherwise.
            container.Register(Component.For<IDatabaseInstanceManager>()
                .ImplementedBy<SqlExpressDatabaseInstanceManager>()
                .LifestyleTransient());

            container.Register(Component.For<IDatabaseInstanceManager>()
                .ImplementedBy<LocalDbDatabaseInstanceManager>()
                .LifestyleTransient());

            // This typed factory's resolves go through that same selector, so the selector also
            // decides which implementation the factory hands out.
            container.Register(Component.For<IDatabaseInstanceManagerFactory>()
                .AsFactory());


            container.Register(Component.For<IAuditLogActionClientDetails>()
                .ImplementedBy<ConnectAuditLogActionClientDetails>()
                .LifestyleTransient());

            container.Register(
                Component.For<IAboutAndHelpService>()
                    .ImplementedBy<AboutAndHelpService>()
                    .LifestyleTransient());
            // Singleton, so every consumer shares one LoginAttemptLogger.
            container.Register(
                Component.For<ILoginAttemptLogger>()
                    .ImplementedBy<LoginAttemptLogger>()
                    .LifestyleSingleton());

            // The UDI registrations run before the usage-metric filter is registered and before
            // the database selector is added.
            RegisterUDIComponents(container);

            // No lifestyle is given, so the default singleton applies.
            container.Register(Component.For<IUsageMetricFilter>()
                .ImplementedBy<ConnectUsageMetricFilter>());

            //resolves IDatabaseInstanceManager by runtime state
            container.Kernel.AddHandlerSelector(new DatabaseInstanceManagerSelector());
        }

        /// <summary>
        /// Registers the Connect implementation of the UDI data provider as transient, and the UDI
        /// serial-number repository on the default singleton lifestyle.
        /// </summary>
        private static void RegisterUDIComponents(IWindsorContainer container)
        {
            container.Register(
                                    Component.For<IUDIDataProvider>()
                                        .ImplementedBy<UDIDataProviderConnect>()
                                        .LifestyleTransient());

            container.Register(
            Component.For<IUDISerialNumberRepository>()
                .ImplementedBy<UDISerialNumberRepositoryConnect>());
        }
    }
}
