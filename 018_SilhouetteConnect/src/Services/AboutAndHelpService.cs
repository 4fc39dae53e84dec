/*
 * Renders the About page as HTML. GetHtml gathers values into a view model from the support
 * statement, machine settings, the configuration service, the database maintenance factory and the
 * UDI barcode generator. It then loads a Razor template embedded in the assembly, replaces every
 * "~" with the web base URL and compiles the template against the model. Configuration-backed
 * values fall back to built-in defaults when the database is not initialised or the lookup fails,
 * while a missing CSS bundle, a missing template or an invalid sync URL throws.
 */
namespace Silhouette.Connect.Services
{
    using System;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.IO;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Text;
    using RazorEngine.Templating;
    using Silhouette.Api.Admin.Configuration;
    using Silhouette.Common;
    using Silhouette.Common.OperationHandling;
    using Silhouette.Common.Settings;
    using Silhouette.Connect.Configuration;
    using Silhouette.Connect.Infrastructure.Factories;
    using Silhouette.Connect.Templates;
    using Silhouette.DataAccess.Framework;
    using Silhouette.Gs1Barcode;
    using Silhouette.Shared.UDI;

    /// <summary>
    /// This service provides About Screen related methods and queries
    /// </summary>
    public class AboutAndHelpService : IAboutAndHelpService
    {
        private readonly IConfigurationService configurationService;
        private readonly Silhouette.Api.Config.IApplicationSettings applicationSettings;
        private readonly IClientDatabaseMaintenanceFactory databaseMaintenanceFactory;
        private readonly IUDIBarcodeGenerator udiBarcodeGenerator;

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutAndHelpService" /> class.
        /// </summary>
        /// <param name="configurationService">Provides configuration queries</param>
        /// <param name="applicationSettings">Provides settings used to amend the About screen</param>
        /// <param name="databaseMaintenanceFactory">Provides instance specific information about the connected database</param>
        /// <param name="udiBarcodeGenerator"></param>
        public AboutAndHelpService(IConfigurationService configurationService,
            Silhouette.Api.Config.IApplicationSettings applicationSettings,
            IClientDatabaseMaintenanceFactory databaseMaintenanceFactory,
            IUDIBarcodeGenerator udiBarcodeGenerator)
        {
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.databaseMaintenanceFactory = databaseMaintenanceFactory ?? throw new ArgumentNullException(nameof(databaseMaintenanceFactory));
            this.udiBarcodeGenerator = udiBarcodeGenerator ?? throw new ArgumentNullException(nameof(udiBarcodeGenerator));
        }

        public string GetHtml()
        {
            var viewModel = new AboutPageViewModel();
            // Reads the support file each time; the text is empty when the file is absent.
            viewModel.SupportText = applicationSettings.SupportStatement;
            viewModel.HelpManualsUrl = this.HelpUrl();
            viewModel.CssUrl = GetCssUrl();
            viewModel.SyncEnabled = MachineSettings.Instance.SyncEnabled;
            // With sync on, GetRootUrl throws for a URL lacking the service segment, so the whole
            // page fails instead of showing a blank.
            viewModel.SyncUrl = MachineSettings.Instance.SyncEnabled ? MachineSettings.GetRootUrl() : string.Empty;
            viewModel.ShowDatabaseVersion = GetShowDatabaseVersion();

            var databaseConnectionDetails = new SqlConnectionStringBuilder(MachineSettings.Instance.DatabaseConnectionString);
            
            // Keeps the text after the first backslash, so .\Silhouette gives Silhouette; with no
            // backslash, IndexOf returns -1, the start index becomes 0 and the whole data source
            // is kept.
            viewModel.DatabaseInstance = databaseConnectionDetails.DataSource.Substring(databaseConnectionDetails.DataSource.IndexOf('\\') + 1);
           
            // The version text comes from the current client database's SQL Server instance and is
            // queried on each page build.
            var clientDbMaintenance = this.databaseMaintenanceFactory.Create(ClientDatabaseType.Current);
            viewModel.DatabaseVersion = clientDbMaintenance.SqlServerInstanceVersion();

            Gs1BarcodeResult UdiBarcodeResult = this.udiBarcodeGenerator.GetUDIBarcode();
            // A null result leaves the barcode fields unset on the model and only logs the
            // failure.
            if(UdiBarcodeResult != null)
            {
                viewModel.UdiHri = UdiBarcodeResult.HRI;
                var base64String = Convert.ToBase64String(UdiBarcodeResult.Image);
                viewModel.UDIBarcodeImage = "data:image/bmp;base64, " + base64String;
            }
            else
            {
                Log.Error("Unable to generate UDI barcode.");
            }

            var template = GetTemplate();
            // Every tilde in the template text is replaced, not only those inside URLs.
            template = template.Replace("~", M2ConnectionConstants.SilhouetteWebUrl);

            // A new Razor service is created and disposed per call, so the template is compiled on
            // every request.
            using (var service = RazorEngineService.Create())
            {
                var html = service.RunCompile(template, string.Empty, viewModel.GetType(), viewModel);

                return html;
            }
        }

        /// <summary>
        /// Gets the url to the client's css file
        /// </summary>
        /// <returns></returns>
        private static string GetCssUrl()
        {
            var bundleFolder = Path.Combine(DirectoryManager.WebRootFolder, "dist", "app");

            // Exactly one hashed bundle file must exist; none or several make the page fail.
            var matches = Directory.GetFiles(bundleFolder, "app-*.bundle.css");

            if (matches.Length != 1)
            {
                throw new Exception("Unable to find Connect css file");
            }

            var fileName = Path.GetFileName(matches[0]);

            return M2ConnectionConstants.SilhouetteWebUrl + "/dist/app/" + fileName;
        }

        private static string GetTemplate()
        {
            // The resource name must match the embedded template's namespace-qualified name; a
            // mismatch yields a null stream.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Silhouette.Connect.Templates.AboutPage.cshtml"))
            {
                if (stream == null)
                {
                    throw new Exception("Invalid template path");
                }

                using (TextReader tr = new StreamReader(stream, Encoding.UTF8))
                {
                    return tr.ReadToEnd();
                }
            }
        }

        private string HelpUrl()
        {
            // This fixed fallback is used unless the database is initialised and the configured
            // help URL loads successfully.
            var helpUrl = "https://manuals-host.example/manuals/silhouette/4.20.28.0";

            if (DatabaseInitialiser.Initialised)
            {
                IOperationResult<HelpUrlConfiguration> response = this.configurationService.GetHelpUrlConfiguration();

                if (response.Success)
                {
                    helpUrl = HelpUrlConfigurationHelper.GetHelpUrl(response.Result);
                }
                else
                {
                    Log.Error("HelpUrl parameter not found");
                }
            }

            return helpUrl;
        }

        private bool GetShowDatabaseVersion()
        {
            if (DatabaseInitialiser.Initialised)
            {
                // The configuration service is consulted only once DatabaseInitialiser reports the
                // database ready.
                IOperationResult<AboutScreenConfiguration> response = this.configurationService.GetAboutScreenConfiguration();

                if (response.Success)
                {
                    return response.Result.ShowDatabaseVersion;
                }
                else
                {
                    Log.Error("ShowDatabaseVersion not found");
                }
            }

            // Defaults to showing the database version when the setting cannot be read.
            return true;
        }
    }
}
