/*
 * Runs the application's startup sequence behind a splash view with a marquee progress bar. It
 * creates the program-data folders, runs sanity checks, loads machine settings, decides whether a
 * mode must be chosen, applies any chosen mode by archiving or deleting clinical data, and then
 * configures the registry, file system and database before moving on to login or another view.
 * Control enters through OnDisplayingToUser, which stores an optional ModeSelectionResult and
 * calls RunStartupProcess. Each failing step leads to Shell.ExitApplication and stops the
 * sequence. The modeSelectionResult field is shared state: it comes from the display argument or
 * from the sync URL check, is applied by ProcessModeSelection, and is then cleared.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;
using System.Windows.Forms;
using NodaTime;
using Silhouette.Common;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.Connect.Initialization;
using Silhouette.Connect.Services;
using Silhouette.Connect.Properties;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using UnitTimeZoneMappingView = Silhouette.Connect.UI.Views.UnitTimeZoneMapping.UnitTimeZoneMappingView;

namespace Silhouette.Connect.UI.Views.ApplicationStartup
{
    /// <summary>
    /// The main Silhouette Connect Startup Screen
    /// </summary>
    public partial class StartupView : ShellView
    {
        /// <summary>
        /// When true, mode selection is shown even if IsModeConfigured reports a configured mode.
        /// It is only consulted when no mode selection result is pending.
        /// </summary>
        private readonly bool forceModeSelection;

        private readonly IClinicalDataHelper clinicalDataHelper;
        private readonly IDatabaseInitialization databaseInitialization;
        private readonly IClientDatabaseMaintenanceFactory clientDatabaseMaintenanceFactory;
        private readonly IFileSystem fileSystem;
        private readonly ISanityChecks sanityChecks;
        private readonly IConnectDirectoryManager directoryManager;
        private readonly ILoginViewFactory loginViewFactory;
        private readonly ISettingsFileRepository settingsFileRepository;
        private readonly ITokenPersistenceService tokenPersistenceService;

        /// <summary>
        /// Holds the pending mode choice for this pass. Null means there is nothing to apply, and
        /// RunStartupProcess clears it after ProcessModeSelection succeeds, so a choice is applied
        /// only once.
        /// </summary>
        private ModeSelectionResult modeSelectionResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="StartupView" /> class.
        /// </summary>
        public StartupView(
            bool forceModeSelection,
            IClinicalDataHelper clinicalDataHelper,
            IDatabaseInitialization databaseInitialization,
            IClientDatabaseMaintenanceFactory clientDatabaseMaintenanceFactory,
            IFileSystem fileSystem,
            ISanityChecks sanityChecks,
            IConnectDirectoryManager directoryManager,
            ILoginViewFactory loginViewFactory,
            ISettingsFileRepository settingsFileRepository,
            ITokenPersistenceService tokenPersistenceService)
        {
            this.forceModeSelection = forceModeSelection;
            // Each dependency is required, so a null fails construction at once rather than
            // partway through the startup steps.
            this.clinicalDataHelper = clinicalDataHelper ?? throw new ArgumentNullException(nameof(clinicalDataHelper));
            this.databaseInitialization = databaseInitialization ?? throw new ArgumentNullException(nameof(databaseInitialization));
            this.clientDatabaseMaintenanceFactory = clientDatabaseMaintenanceFactory ?? throw new ArgumentNullException(nameof(clientDatabaseMaintenanceFactory));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.sanityChecks = sanityChecks ?? throw new ArgumentNullException(nameof(sanityChecks));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.loginViewFactory = loginViewFactory ?? throw new ArgumentNullException(nameof(loginViewFactory));
            this.settingsFileRepository = settingsFileRepository ?? throw new ArgumentNullException(nameof(settingsFileRepository));
            this.tokenPersistenceService = tokenPersistenceService ?? throw new ArgumentNullException(nameof(tokenPersistenceService));

            // InitializeComponent creates the labels, so it must run before their texts are set
            // below.
            InitializeComponent();

            // The version is formatted into a resource template. The status label starts empty and
            // is filled in as each step begins.
            this.lblVersion.Text = string.Format(Resources.SilhouetteConnectVersion, "4.20 (build 28)");
            this.lblStatus.Text = string.Empty;
        }

        /// <summary>
        /// Tells the shell that leaving or closing this view needs no confirmation.
        /// </summary>
        public override bool RequiresExitConfirmation => false;

        /// <summary>
        /// This method is called when the view is about to be displayed to the user.
        /// </summary>
        protected override async void OnDisplayingToUser(object obj)
        {
            // Any argument that is not a ModeSelectionResult, null included, becomes null, which
            // selects the normal path that checks whether a mode is already configured.
            modeSelectionResult = obj as ModeSelectionResult;

            await RunStartupProcess();
        }

        private async Task RunStartupProcess()
        {
            //Run the sanity checks.
            this.lblStatus.Text = Resources.StartupViewStatusSanityCheck;
            // The folders are created first because later steps write into them. On failure an
            // error box has already been shown, so the application just exits.
            if (!CreateProgramDataFolder())
            {
                Shell.ExitApplication();
                return;
            }

            // PerformSanityChecks runs the checks on a worker thread, which keeps the UI thread
            // free while the marquee animates.
            StepResult stepResult = await this.PerformSanityChecks();
            if (stepResult == StepResult.ExitApplication)
            {
                Shell.ExitApplication();
                return;
            }

            //Setup the MachineSettings object
            if (!this.InitialiseMachineSettings())
            {
                // Every later step reads MachineSettings.Instance, so startup cannot continue
                // without it. InitialiseMachineSettings has already shown the reason.
                Shell.ExitApplication();
                return;
            }

            this.lblStatus.Text = Resources.StartupViewStatusConfiguring;

            // This runs after settings load because it compares the loaded SyncUrl with the saved
            // verification file. A mismatch fills modeSelectionResult, so the branch below
            // archives the data and re-applies syncing mode.
            EnsureSyncingModeHasCorrectSyncUrl();
            
            //Are we waiting for a ModeSelectionResult to be returned?
            if (this.modeSelectionResult != null)
            {
                //Process the selection from the ModeSelectionForm.
                StepResult modeSelectionResult = await this.ProcessModeSelection();
                // This local variable shadows the field name, but ProcessModeSelection still reads
                // the field.
                if (modeSelectionResult == StepResult.ExitApplication)
                {
                    Shell.ExitApplication();
                    return;
                }

                // Clearing the field means a later run of this method checks IsModeConfigured
                // instead of applying the same choice again.
                this.modeSelectionResult = null;
            }
            else
            {
                //Is this the first time running Silhouette Connect?
                if (this.forceModeSelection || !this.IsModeConfigured())
                {
                    // Mode selection is reached when it is forced, or when neither a sync URL nor
                    // an existing database shows a configured mode.
                    Log.Info("Launching SilhouetteConnect mode selection.");

                    // Tells the selection view whether database files or SDR files are present on
                    // this machine.
                    bool hasClinicalData = this.HasClinicalData();

                    // The registry, file system and database steps are skipped on this pass.
                    Shell.MoveToView(new ModeSelectionView(hasClinicalData));
                    return;
                }
            }

            // The remaining setup runs only once a mode is settled, whether it was just applied or
            // was already configured.
            if (this.ConfigureRegistry() == StepResult.ExitApplication)
            {
                Shell.ExitApplication();
                return;
            }

            // InitialiseFileSystem only logs its failure and shows no message box before the exit.
            if (!this.InitialiseFileSystem())
            {
                Shell.ExitApplication();
                return;
            }

            // This installs a factory rather than an instance, so Database.Instance and
            // SyncEnabled are read each time the factory runs, not now.
            this.SetupImageCaptureSizeUpdater();

            this.lblStatus.Text = Resources.StartupViewStatusInitialisingDatabase;

            // The database result decides the final step: the login view, a precondition view, or
            // exit.
            await this.InitialiseDatabase();
        }

        //If the SyncUrl in the new settings does not match those in the currently settings file, archive the db and move into a fresh syncing configuration
        private void EnsureSyncingModeHasCorrectSyncUrl()
        {
            // Only syncing mode has a sync URL to verify.
            if (!MachineSettings.Instance.SyncEnabled)
            {
                return;
            }
            
            var currentSyncVerificationSettings = this.settingsFileRepository.GetSyncVerificationSettings();

            // With no verification file there is nothing to compare.
            // CreateSyncVerificationFileIfRequired writes one later, during InitialiseFileSystem.
            if (currentSyncVerificationSettings == null)
            {
                return;
            }

            // The comparison ignores case, so URLs that differ only in letter case count as equal
            // and trigger no archive.
            if (!currentSyncVerificationSettings.SyncUrl.Equals(MachineSettings.Instance.SyncUrl, StringComparison.OrdinalIgnoreCase))
            {
                Log.WarnFormat("Sync settings do not match. Archiving existing data and forcing a fresh sync.");
                // Builds a Syncing selection from the current settings, so RunStartupProcess
                // archives the data and saves the same URLs again. It replaces any selection
                // passed to the view.
                this.modeSelectionResult = new ModeSelectionResult(ModeSelectionOption.Syncing, MachineSettings.Instance.SyncUrl, MachineSettings.Instance.ProxyUrl);
            }
        }

        private bool CreateProgramDataFolder()
        {
            try
            {
                // Creates both the common and the per-user data folders. Creating a folder that
                // already exists is not an error.
                this.fileSystem.Directory.CreateDirectory(DirectoryManager.CommonProgramDataFolder);
                this.fileSystem.Directory.CreateDirectory(DirectoryManager.UserProgramDataFolder);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is reported as missing file rights, and the caller exits on false.
                Log.Error(Resources.InsufficientFileRights, ex);
                this.ErrorMessageBox(Resources.InsufficientFileRights, Resources.SilhouetteConnect);
                return false;
            }
        }

        private bool InitialiseMachineSettings()
        {
            try
            {
                // The settings directory is created before MachineSettings.Instance is read on the
                // next line.
                this.fileSystem.Directory.CreateDirectory(this.directoryManager.CommonSettingsDirectory);

                // Exceptions from either line are split by type: an IOException is reported as
                // missing rights and any other as an invalid settings file. Both return false.
                return MachineSettings.Instance != null;
            }
            catch (IOException ex)
            {
                Log.Error(Resources.InsufficientFileRights, ex);
                this.ErrorMessageBox(Resources.InsufficientFileRights, Resources.SilhouetteConnect);
            }
            catch (Exception ex)
            {
                Log.Error(Resources.InvalidSettingsFile, ex);
                this.ErrorMessageBox(Resources.InvalidSettingsFile, Resources.SilhouetteConnect);
            }
            
            return false;
        }
        
        private void SetupImageCaptureSizeUpdater()
        {
            // The second argument is the negation of SyncEnabled, evaluated each time the factory
            // is invoked.
            ImageCapture.ImageCaptureSizeUpdaterFactory = () =>
                new ImageCaptureSizeUpdater(Database.Instance.Images.ScanDataRecord, !MachineSettings.Instance.SyncEnabled);
        }

        private bool InitialiseFileSystem()
        {
            try
            {
                // The temp path is set before ClearTemporaryFiles, so the clear acts on the
                // directory manager's temp folder.
                FileUtil.TemporaryFilePath = this.directoryManager.TempFileFolder;
                FileUtil.ClearTemporaryFiles();

                // The directory structure is created before the support text and sync verification
                // files below are written.
                directoryManager.CreateDirectoryStructure();
                this.CreateDefaultSupportTextFileIfNotPresent();

                //Create the sync verification file if required
                this.CreateSyncVerificationFileIfRequired();

                return true;
            }
            catch (Exception ex)
            {
                // Any failure here returns false and the caller exits. No message box is shown.
                Log.Error("Error initialising directories", ex);
                return false;
            }
        }

        private async Task<StepResult> ProcessModeSelection()
        {
            Log.InfoFormat("Processing selected mode {0}", this.modeSelectionResult.SelectedOption);

            // Persisted tokens are cleared for every mode choice, before the switch, so none carry
            // over into the new mode.
            tokenPersistenceService.ClearPersistedTokens();

            var option = this.modeSelectionResult.SelectedOption;
            switch (option)
            {
                case ModeSelectionOption.Standalone:
                    return await ProcessModeSelectionStandalone();

                case ModeSelectionOption.DeleteData:
                    return await ProcessModeSelectionResetData();

                case ModeSelectionOption.Syncing:
                    return await ProcessModeSelectionSyncing(this.modeSelectionResult.SyncUrl, this.modeSelectionResult.ProxyUrl);

                default:
                    // An option outside the three handled values throws instead of returning a
                    // step result.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private async Task<StepResult> ProcessModeSelectionStandalone()
        {
            // Standalone and syncing share the archive step. Settings are rewritten only when both
            // the archive and the settings reset succeed; otherwise the ExitApplication result is
            // passed back.
            StepResult archiveResult = await ArchiveClinicalDataAndResetSettings();

            if (archiveResult == StepResult.Success)
            {
                this.SetMachineSettings(false, null, null);
            }

            return archiveResult;
        }

        private async Task<StepResult> ProcessModeSelectionResetData()
        {
            Log.Info("Deleting SilhouetteConnect Data");

            // Deletion runs on a worker thread. Any result other than Success shows an error and
            // exits without touching the settings.
            var clinicalDataResult = await Task.Run(() => clinicalDataHelper.DeleteClinicalData());

            Log.InfoFormat("DeleteClinicalData result: {0}", clinicalDataResult);

            if (clinicalDataResult != DeleteClinicalDataResult.Success)
            {
                this.ErrorMessageBox(Resources.StartupViewErrorDeletingClinicalData, Resources.MessageBoxTitleError);
                return StepResult.ExitApplication;
            }

            bool systemSettingsDeleted = false;
            await Task.Run(() =>
            {
                // The captured variable is written on the worker thread and read only after the
                // await completes.
                systemSettingsDeleted = clinicalDataHelper.ResetSystemSettingsToDefault(true, false);
            });

            // Unlike the archive path, a failed settings reset here does not stop the method.
            // Machine settings are still set to standalone below.
            if (!systemSettingsDeleted)
            {
                this.ErrorMessageBox(Resources.StartupViewErrorDeletingSystemSettings, Resources.MessageBoxTitleError);
            }
            else
            {
                this.InfoMessageBox(Resources.StartupViewDataDeleted, Resources.Exit);
            }

            this.SetMachineSettings(false, null, null);

            // Deleting data always ends the application, even on success, after the user has been
            // informed.
            return StepResult.ExitApplication;
        }

        private async Task<StepResult> ProcessModeSelectionSyncing(string syncUrl, string proxyUrl)
        {
            StepResult archiveResult = await ArchiveClinicalDataAndResetSettings();

            if (archiveResult == StepResult.Success)
            {
                // The sync and proxy URLs from the selection are saved only after the archive has
                // succeeded.
                this.SetMachineSettings(true, syncUrl, proxyUrl);
            }

            return archiveResult;
        }
        
        private async Task<StepResult> ArchiveClinicalDataAndResetSettings()
        {
            // The status label is updated before the worker starts, so the archiving message is
            // visible while the archive runs.
            this.lblStatus.Text = Resources.StartupViewStatusArchiving;

            Log.Info("Archiving clinical data.");

            // Any result other than Success stops here, before system settings are reset.
            ArchiveClinicalDataResult clinicalDataResult = await Task.Run(() => clinicalDataHelper.ArchiveClinicalData());
            if (clinicalDataResult != ArchiveClinicalDataResult.Success)
            {
                this.ErrorMessageBox(Resources.StartupViewErrorArchivingData, Resources.MessageBoxTitleError);
                return StepResult.ExitApplication;
            }

            var systemSettingsDeleted = false;
            await Task.Run(() =>
            {
                // The flags differ from the delete path (false, false here versus true, false
                // there). The variable is read only after the await.
                systemSettingsDeleted = clinicalDataHelper.ResetSystemSettingsToDefault(false, false);
            });

            if (!systemSettingsDeleted)
            {
                this.ErrorMessageBox(Resources.StartupViewErrorDeletingSystemSettings, Resources.MessageBoxTitleError);
                return StepResult.ExitApplication;
            }

            return StepResult.Success;
        }

        private bool HasClinicalData()
        {
            IClientDatabaseMaintenance clientDatabaseMaintenance = clientDatabaseMaintenanceFactory.Create(ClientDatabaseType.Current);
            // Either database files for the current database or any SDR files count as existing
            // clinical data.
            return clientDatabaseMaintenance.DatabaseFilesExist() || this.fileSystem.HasAnySdrFiles(this.directoryManager);
        }

        private void SetMachineSettings(bool syncEnabled, string syncUrl, string proxyUrl)
        {
            //Create the settings directory if it does not exist
            this.fileSystem.Directory.CreateDirectory(this.directoryManager.CommonSettingsDirectory);

            // Both URLs are logged as given; standalone passes null for both.
            Log.InfoFormat("Setting MachineSettings - SyncEnabled: '{0}' - SyncUrl: '{1}' - ProxyUrl: '{2}'", syncEnabled, syncUrl, proxyUrl);

            // The fields are set on the shared singleton and then persisted by Save. Null URLs
            // clear the stored sync and proxy values.
            MachineSettings.Instance.SyncEnabled = syncEnabled;
            MachineSettings.Instance.SyncUrl = syncUrl;
            MachineSettings.Instance.ProxyUrl = proxyUrl;
            
            MachineSettings.Save();
        }

        private StepResult ConfigureRegistry()
        {
            try
            {
                // Any exception is logged, shown, and mapped to ExitApplication.
                CallbackRegistryConfiguration.Configure();
                return StepResult.Success;
            }
            catch (Exception ex)
            {
                Log.Error("Error configuring registry", ex);
                this.ErrorMessageBox(Resources.StartupViewErrorConfiguringRegistry, Resources.MessageBoxTitleError);
                return StepResult.ExitApplication;
            }
        }

        private bool IsModeConfigured()
        {
            //If the MachineSettings object says SyncEnabled = true, the configured mode should be 'Syncing'
            if (MachineSettings.Instance.SyncEnabled)
            {
                // In syncing mode only a non-empty SyncUrl counts as configured; the database is
                // not checked.
                return !string.IsNullOrEmpty(MachineSettings.Instance.SyncUrl);
            }

            try
            {
                //Check database exists
                IClientDatabaseMaintenance clientDatabaseMaintenance = clientDatabaseMaintenanceFactory.Create(ClientDatabaseType.Current);
                // Both the database files and the database itself must exist for the mode to count
                // as configured.
                if (clientDatabaseMaintenance.DatabaseFilesExist() && clientDatabaseMaintenance.Exists())
                {
                    return true;
                }

                //If the old SQL CE database file exists - it means its the first time we are running SC with the NEW MachineSettings.xml
                if (File.Exists(this.directoryManager.SqlCompactEditionDatabaseFilePath))
                {
                    // An old SQL CE database file also counts as configured, so its data moves on
                    // to database initialisation rather than to mode selection.
                    return true;
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Error checking if database exists", ex);
                this.ErrorMessageBox(Resources.StartupViewErrorCheckingIfDatabaseExists, Resources.DatabaseError);
                Shell.ExitApplication();
            }

            // Reached when neither database check passes, or after a SqlException has been
            // reported.
            return false;
        }

        private async Task InitialiseDatabase()
        {
            // Run returns a value through an out parameter, so the worker lambda packs the result
            // and the missing precondition into a tuple.
            var (dbInitializationResult, missingPrecondition) = await Task.Run(() =>
            {
                DatabaseInitializationResult initializationResult = this.databaseInitialization.Run(out MissingUpgradePrecondition missing);
                return (initializationResult, missing);
            });

            // Success and SyncDatabaseRestored lead to login, the latter after a notice.
            // PreconditionNeedsSatisfying is handed to SatisfyPrecondition, and every other result
            // shows its message and exits.
            if (dbInitializationResult == DatabaseInitializationResult.Success)
            {
                MoveToLogin();
                return;
            }

            if (dbInitializationResult == DatabaseInitializationResult.SyncDatabaseRestored)
            {
                this.InfoMessageBox(Resources.StartupViewSyncDatabaseRestored, Resources.SilhouetteConnect);
                MoveToLogin();
                return;
            }

            if (dbInitializationResult == DatabaseInitializationResult.PreconditionNeedsSatisfying)
            {
                this.SatisfyPrecondition(missingPrecondition);
                return;
            }

            this.ShowDatabaseInitializationErrorMessage(dbInitializationResult);
            Shell.ExitApplication();
        }

        private void CreateSyncVerificationFileIfRequired()
        {
            //If we are syncing mode, create the SyncVerification file if it doesn't exist. 
            if (MachineSettings.Instance.SyncEnabled)
            {
                // Whenever syncing is enabled, verification settings are saved from the current
                // MachineSettings. EnsureSyncingModeHasCorrectSyncUrl compares against this file
                // on later starts.
                var syncVerificationSettings = SyncVerificationSettings.FromMachineSettings(MachineSettings.Instance);
                this.settingsFileRepository.SaveSyncVerificationSettings(syncVerificationSettings);
            }
        }

        private void MoveToLogin()
        {
            // The login view comes from the injected factory rather than being constructed here.
            LoginView loginView = loginViewFactory.Create();

            Shell.MoveToView(loginView);
        }

        private void SatisfyPrecondition(MissingUpgradePrecondition missingPrecondition)
        {
            // Only unit time zone mapping can be satisfied here, through a view given NodaTime's
            // TZDB provider. Any other missing precondition is logged and the application exits.
            if (missingPrecondition == MissingUpgradePrecondition.UnitTimezoneMapping)
            {
                var unitTimeZoneMappingView = new UnitTimeZoneMappingView(DateTimeZoneProviders.Tzdb);
                Shell.MoveToView(unitTimeZoneMappingView);
                return;
            }

            Log.ErrorFormat(Resources.StartupViewPreConditionError, missingPrecondition);
            Shell.ExitApplication();
        }

        private void ShowDatabaseInitializationErrorMessage(DatabaseInitializationResult result)
        {
            // Maps failure results to message boxes. Success, PreconditionFailedUnknown and
            // PreconditionNeedsSatisfying show nothing, and unexpected values are only logged;
            // InitialiseDatabase exits after this call in any case.
            switch (result)
            {
                case DatabaseInitializationResult.UpgradeFailed:
                    this.ErrorMessageBox(Resources.UpgradeFailedText, Resources.UpgradeNotPossible);
                    break;

                case DatabaseInitializationResult.MobileDataFound:
                    this.ErrorMessageBox(Resources.MobileDataIsNotSupported, Resources.MessageBoxTitleError);
                    break;

                case DatabaseInitializationResult.TissueTypeDataFound:
                    this.ErrorMessageBox(Resources.TissueTypeDataIsNotSupported, Resources.UpgradeNotPossible);
                    break;

                case DatabaseInitializationResult.PreconditionFailedUnitTimezoneMapping:
                    this.ErrorMessageBox(Resources.UnitTimeZoneMappingFileNotPresent, Resources.MessageBoxTitleError);
                    break;

                case DatabaseInitializationResult.PreconditionFailedPatientIdentitfierMapping:
                    this.ErrorMessageBox(Resources.PatientIdentifierMappingFileNotPresent, Resources.MessageBoxTitleError);
                    break;

                case DatabaseInitializationResult.SqlInstanceUnavailable:
                    this.ErrorMessageBox(Resources.SqlEngineUnavailable, Resources.SilhouetteConnect);
                    break;

                case DatabaseInitializationResult.DatabaseUnusable:
                    this.ErrorMessageBox(Resources.DatabaseUnusable, Resources.DatabaseError);
                    break;

                case DatabaseInitializationResult.ErrorMovingToLocalDb:
                    this.ErrorMessageBox(Resources.ErrorMovingToLocalDb, Resources.DatabaseError);
                    break;

                case DatabaseInitializationResult.Success:
                case DatabaseInitializationResult.PreconditionFailedUnknown:
                case DatabaseInitializationResult.PreconditionNeedsSatisfying:
                    break;

                default:
                    Log.WarnFormat("Unexpected database initialisation result {0}", result);
                    break;
            }
        }

        private void CreateDefaultSupportTextFileIfNotPresent()
        {
            string supportTextFilePath = this.directoryManager.GetSupportStatementTextPath();
            // An existing file is left untouched, so edits to it survive restarts. The default
            // text comes from an embedded resource.
            if (!this.fileSystem.File.Exists(supportTextFilePath))
            {
                this.fileSystem.File.WriteAllText(supportTextFilePath, StringUtil.ReadEmbeddedStringResource("Silhouette.Connect.Support.txt"));
            }
        }

        private async Task<StepResult> PerformSanityChecks()
        {
            // The checks run on a worker thread so the UI thread stays responsive.
            SanityCheckResult result = await Task.Run(() => this.sanityChecks.Run());

            switch (result)
            {
                // Only Ok continues. Known failures show a message and unknown ones are only
                // logged, but all of them return ExitApplication.
                case SanityCheckResult.Ok:
                    return StepResult.Success;

                case SanityCheckResult.WindowsUserIsNotAuthenticated:
                    Log.Error(Resources.InsufficientWindowsRights);
                    this.ErrorMessageBox(Resources.InsufficientWindowsRights, Resources.SilhouetteConnect);
                    break;

                case SanityCheckResult.InvalidProgramDataDirectoryPermissions:
                    Log.Error(Resources.InsufficientFileRights);
                    this.ErrorMessageBox(Resources.InsufficientFileRights, Resources.SilhouetteConnect);
                    break;

                default:
                    Log.ErrorFormat(Resources.StartupViewUnknownSanityCheckResult, result);
                    break;
            }

            return StepResult.ExitApplication;
        }

        /// <summary>
        /// The outcome of a startup step: continue, or stop the sequence and exit, usually after a
        /// message has already been shown.
        /// </summary>
        private enum StepResult
        {
            Success,
            ExitApplication
        }
    }
}
