/*
 * Answers the shared application-settings contract for the Connect client by drawing on three
 * sources. Path lookups go to the injected directory manager, modes and numeric limits are read
 * from the MachineSettings singleton on every access, and the OpenID authority comes from the
 * client configuration service. Members tied to SilhouetteCentral throw NotSupportedException
 * instead of returning a value. Nothing is cached, so a change to machine settings, organisation
 * settings or the support file shows on the next read.
 */
namespace Silhouette.Connect.Configuration
{
    using System;
    using System.IO.Abstractions;
    using System.Threading;
    using System.Threading.Tasks;
    using Silhouette.Api.Config;
    using Silhouette.Connect.Services;
    using Silhouette.Shared;
    using Silhouette.Shared.Settings;

    /// <summary>
    /// Supplies the profile management feature with settings
    /// </summary>
    public class ApplicationSettings : IApplicationSettings
    {
        private readonly IClientConfigurationService _clientConfigurationService;
        private readonly IDirectoryManager _directoryManager;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSettings" /> class.
        /// </summary>
        public ApplicationSettings(IClientConfigurationService clientConfigurationService,
            IDirectoryManager directoryManager, IFileSystem fileSystem)
        {
            _clientConfigurationService = clientConfigurationService ?? throw new ArgumentNullException(nameof(clientConfigurationService));
            _directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// Delegates to the directory manager, which appends "{id}.xml" to the Reports folder under
        /// the program data folder; the file need not exist.
        /// </summary>
        public string GetAssessmentReportTemplateFilename(Guid reportTemplateId)
            => _directoryManager.GetAssessmentReportTemplatePath(reportTemplateId);

        public string GetEmailTemplatePath(string fileName) => throw new NotSupportedException("Get email template path currently only applies to SilhouetteCentral");

        public string GetEmailAttachmentDirectory() => throw new NotSupportedException("Get Email Attachment Directory currently only applies to SilhouetteCentral");

        public string GetClinicalExportDirectory() => _directoryManager.GetClinicalExportDirectory();

        public string GetConnectSyncDatabaseArchiveDirectory() => throw new NotSupportedException("Get Connect Sync Database Archive Directory currently only applies to SilhouetteCentral");

        /// <summary>
        /// Standalone machines get an empty string without contacting the service; with sync on,
        /// the configuration is awaited without cancellation and the authority is lowercased, and a
        /// null authority gives null.
        /// </summary>
        public async Task<string> GetOpenIdConnectAuthorityAsync()
        {
            if (!MachineSettings.Instance.SyncEnabled)
            {
                return string.Empty;
            }

            if (_clientConfigurationService == null)
            {
                throw new NullReferenceException("ClientConfigurationService has not been provided.");
            }

            var openIdConfiguration = await _clientConfigurationService.GetClientConfiguration(CancellationToken.None);
            return openIdConfiguration.OpenIdConnectAuthority?.ToLowerInvariant();
        }

        /// <summary>
        /// Evaluated on each read, so toggling SyncEnabled switches the mode immediately.
        /// </summary>
        public SilhouetteApplication ApplicationMode => MachineSettings.Instance.SyncEnabled ? SilhouetteApplication.SilhouetteConnectSyncing : SilhouetteApplication.SilhouetteConnectStandalone;

        public int MaximumAgeOfExportedDataInDays => MachineSettings.Instance.MaximumAgeOfExportedDataInDays;

        public int DaysToKeepArchivedConnectDatabases => throw new NotSupportedException("This setting only applies to SilhouetteCentral");

        public string DateFormat => OrganisationSettings.Instance.DateFormat;

        public int JpegQuality => MachineSettings.Instance.JpegQuality;

        public string SupportStatement
        {
            get
            {
                var path = _directoryManager.GetSupportStatementTextPath();
                // A missing support file yields an empty string instead of an exception; the text
                // is reread on every access.
                return _fileSystem.File.Exists(path) ? _fileSystem.File.ReadAllText(path) : string.Empty;
            }
        }
    }
}
