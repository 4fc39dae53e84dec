/*
 * Decides at startup how to bring the client database into a usable state and reports the outcome
 * as a DatabaseInitializationResult. Run first makes sure the SQL instance is running. It then
 * calls PrepareDatabaseForInitialisation, which compares whether the database is registered with
 * whether its files exist, and then acts on its status. Depending on the case it drops, attaches,
 * creates or recovers the database, restores a sync backup, or moves a SQL Express database to
 * LocalDB. Most helpers create a fresh maintenance object from the factory, so no connection state
 * is shared between them. Exceptions are turned into result codes and never leave Run.
 */
using log4net;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.Connect.Infrastructure.Logging;
using Silhouette.Connect.Properties;
using Silhouette.Connect.Services;
using Silhouette.Connect.Sync;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using System.IO.Abstractions;

namespace Silhouette.Connect.Initialization
{
    public class DatabaseInitialization : IDatabaseInitialization
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseInitialization));

        private readonly IDataAccessLayerInitialization dataAccessInitialization;
        private readonly IClientDatabaseMaintenanceFactory databaseMaintenanceFactory;
        private readonly ISyncDataFolder syncDataFolder;
        private readonly IFileSystem fileSystem;
        private readonly ISyncLocalService syncLocalService;
        private readonly IDatabaseBackupUtility databaseBackupUtility;
        private readonly IConnectDirectoryManager directoryManager;
        private readonly IDatabaseInstanceManagerFactory databaseInstanceManagerFactory;
        private readonly ISqlExpressToLocalDbMigrator localDbMigrator;
        private readonly ILoginAttemptLogger loginAttemptLogger;

        public DatabaseInitialization(IDataAccessLayerInitialization dataAccessInitialization, IClientDatabaseMaintenanceFactory databaseMaintenanceFactory, ISyncDataFolder syncDataFolder, IFileSystem fileSystem, ISyncLocalService syncLocalService, IDatabaseBackupUtility databaseBackupUtility, IConnectDirectoryManager directoryManager, IDatabaseInstanceManagerFactory databaseInstanceManagerFactory, ISqlExpressToLocalDbMigrator localDbMigrator, ILoginAttemptLogger loginAttemptLogger)
        {
            this.dataAccessInitialization = dataAccessInitialization ?? throw new ArgumentNullException(nameof(dataAccessInitialization));
            this.databaseMaintenanceFactory = databaseMaintenanceFactory ?? throw new ArgumentNullException(nameof(databaseMaintenanceFactory));
            this.syncDataFolder = syncDataFolder ?? throw new ArgumentNullException(nameof(syncDataFolder));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.syncLocalService = syncLocalService ?? throw new ArgumentNullException(nameof(syncLocalService));
            this.databaseBackupUtility = databaseBackupUtility ?? throw new ArgumentNullException(nameof(databaseBackupUtility));
            this.directoryManager = directoryManager;
            this.databaseInstanceManagerFactory = databaseInstanceManagerFactory;
            this.localDbMigrator = localDbMigrator ?? throw new ArgumentNullException(nameof(localDbMigrator));
            this.loginAttemptLogger = loginAttemptLogger ?? throw new ArgumentNullException(nameof(loginAttemptLogger));
        }

        /// <summary>
        /// missingUpgradePrecondition is only set to something other than None when
        /// PreconditionNeedsSatisfying is returned.
        /// </summary>
        public DatabaseInitializationResult Run(out MissingUpgradePrecondition missingUpgradePrecondition)
        {
            // Assigned before the try block, so the out parameter holds None on every return path
            // unless the standalone precondition catch overwrites it.
            missingUpgradePrecondition = MissingUpgradePrecondition.None;

            try
            {
                // Checked first, because every later step talks to the SQL instance. If the
                // instance is not running, Run returns without touching the database.
                if (!CheckSqlInstanceAvailability())
                {
                    Log.Error("Sql instance is not available.");
                    return DatabaseInitializationResult.SqlInstanceUnavailable;
                }

                PrepareDatabaseResult prepareDatabaseResult = PrepareDatabaseForInitialisation();
                switch (prepareDatabaseResult)
                {
                    // This case means no database exists yet. Run reports Success but skips the
                    // data-access initialisation, the backup and the login catch-up.
                    case PrepareDatabaseResult.WaitForSyncAtLogin:
                        return DatabaseInitializationResult.Success;
                    case PrepareDatabaseResult.DatabaseUnusable:
                        return DatabaseInitializationResult.DatabaseUnusable;
                    case PrepareDatabaseResult.ErrorMovingToLocalDb:
                        return DatabaseInitializationResult.ErrorMovingToLocalDb;

                    // Reached for ContinueWithInitialisation and SyncBackupRestored. Exceptions
                    // thrown by the calls below are mapped by the catch blocks at the end of Run.
                    default:
                        dataAccessInitialization.InitialiseIfRequired();
                        databaseBackupUtility.PerformBackupIfRequired();

                        // Calling delete here in case the database restore failed and this is a retry,
                        // otherwise the user needs to manually go and delete the folder.
                        syncDataFolder.DeleteSyncFolder();

                        // A restored sync database returns its own result and does not reach
                        // CatchUp below.
                        if (prepareDatabaseResult == PrepareDatabaseResult.SyncBackupRestored)
                        {
                            return DatabaseInitializationResult.SyncDatabaseRestored;
                        }

                        loginAttemptLogger.CatchUp();

                        return DatabaseInitializationResult.Success;
                }
            }
            catch (DatabaseUpgradeException ex)
            {
                Log.Error(ex);
                return DatabaseInitializationResult.UpgradeFailed;
            }
            catch (MobileDataNotSupportedException)
            {
                Log.Error(Resources.MobileDataIsNotSupported);
                return DatabaseInitializationResult.MobileDataFound;
            }
            catch (TissueTypeDataNotSupportedException)
            {
                Log.Error(Resources.TissueTypeDataIsNotSupported);
                return DatabaseInitializationResult.TissueTypeDataFound;
            }
            catch (MissingUpgradePreconditionException ex)
            {
                // With sync enabled, a missing mapping file is fatal, and each precondition maps
                // to its own result. Without sync, execution falls through and the precondition is
                // handed back to the caller through the out parameter.
                if (MachineSettings.Instance.SyncEnabled)
                {
                    switch (ex.MissingUpgradePrecondition)
                    {
                        case MissingUpgradePrecondition.UnitTimezoneMapping:
                            Log.Error("Unit time zone mapping file was not found, and this is required for upgrading the Connect database when sync is enabled.");
                            return DatabaseInitializationResult.PreconditionFailedUnitTimezoneMapping;

                        case MissingUpgradePrecondition.PatientIdentifierMapping:
                            Log.Error("Patient identifier mapping file was not found, and this is required for upgrading the Connect database when sync is enabled.");
                            return DatabaseInitializationResult.PreconditionFailedPatientIdentitfierMapping;

                        default:
                            Log.ErrorFormat("Invalid pre-condition error raised during upgrade: '{0}'", ex.MissingUpgradePrecondition);
                            return DatabaseInitializationResult.PreconditionFailedUnknown;
                    }
                }

                // For standalone database, we can still continue, it just may not function correctly until
                // the info has been supplied.
                missingUpgradePrecondition = ex.MissingUpgradePrecondition;

                Log.InfoFormat("Failed to perform initial db initialisation. Missing upgrade precondition '{0}'. This should be resolved later in the initialisation process.", missingUpgradePrecondition);

                return DatabaseInitializationResult.PreconditionNeedsSatisfying;
            }
            catch (Exception ex)
            {
                // This catches everything else, including the InvalidOperationException that
                // InitialiseIfRequired throws for a database that is not online.
                Log.Error("Error initialising database", ex);
                return DatabaseInitializationResult.DatabaseUnusable;
            }
        }

        private bool CheckSqlInstanceAvailability()
        {
            // The manager is resolved on every call rather than kept in a field.
            IDatabaseInstanceManager databaseInstanceManager = databaseInstanceManagerFactory.Resolve();
            return databaseInstanceManager.EnsureSqlInstanceIsRunning();
        }

        /// <summary>
        /// Ensure the database instance is available and prepares the SQL Server client database so that it can be used if required.
        /// </summary>
        /// <returns><see cref="DatabaseInitialization.PrepareDatabaseResult"/> representing the result of the preparation.</returns>
        private PrepareDatabaseResult PrepareDatabaseForInitialisation()
        {
            // First reconciles the SQL Server registration with the mdf/ldf files on disk, then
            // branches on the status. For example, if the files exist but the database is not
            // registered, the files are attached. After that, a status of Online continues, a
            // failed attach ends up as DoesNotExist, which goes to create or restore, and
            // Restoring goes to recovery.
            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);
            bool databaseExists = databaseMaintenance.Exists();
            bool databaseFilesExist = databaseMaintenance.DatabaseFilesExist();

            if (databaseExists && !databaseFilesExist)
            {
                Log.Error("Database files (mdf/ldf) are missing. Database still exists on SQL Server");

                // When clinical data files are present, the registration is not dropped blindly.
                // Only a sync backup can replace it, and otherwise the database is reported
                // unusable.
                if (HasClinicalDataFiles())
                {
                    return HandleMissingDatabaseFiles();
                }

                Log.Info("No clinical data files. Dropping database and continue with blank setup.");
                // After the drop, execution falls through to the status check below, which sends a
                // missing database on to HandleDatabaseDoesNotExist.
                DropDatabaseWithMissingDatabaseFiles();
            }
            else if (!databaseExists && databaseFilesExist)
            {
                // Any attach failure is swallowed inside AttachDatabaseFiles, so the status read
                // below decides what happens next.
                AttachDatabaseFiles();
            }

            DatabaseStatus status = databaseMaintenance.GetDatabaseStatus();

            Log.InfoFormat("Database status: '{0}'", status);

            if (status == DatabaseStatus.Online)
            {
                EnsureDatabaseIsMultiUser();

                // continue to update database if required
                return PrepareDatabaseResult.ContinueWithInitialisation;
            }

            if (status == DatabaseStatus.DoesNotExist)
            {
                return HandleDatabaseDoesNotExist();
            }

            if (status == DatabaseStatus.Restoring)
            {
                return HandleRestoringState();
            }

            // any other state will not work i.e. Suspect, Offline, EmergencyMode
            return PrepareDatabaseResult.DatabaseUnusable;
        }

        private PrepareDatabaseResult HandleMissingDatabaseFiles()
        {
            // The registered database must be dropped before RestoreSyncedDatabase. Without a sync
            // backup, nothing is dropped and the clinical data stays where it is.
            if (HasSyncBackupToRestore())
            {
                // the database exists, but without database files, so we cannot recover
                // it must be dropped before restoring the backup or the backup will fail
                DropDatabaseWithMissingDatabaseFiles();

                return RestoreSyncedDatabase();
            }

            return PrepareDatabaseResult.DatabaseUnusable;
        }

        /// <summary>
        /// Any exception from the attach is logged and answered by deleting the files. This lets
        /// the status check that follows see a missing database and create a new one.
        /// </summary>
        private void AttachDatabaseFiles()
        {
            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

            try
            {
                databaseMaintenance.AttachDatabase();
            }
            catch
            {
                Log.Error("Failed to attach the database");

                // delete database files so we can create a new database below
                databaseMaintenance.DeleteDatabaseFiles();
            }
        }

        /// <summary>
        /// First tries to bring the database out of the Restoring state. If that leaves it Online,
        /// initialisation continues. An SqlException, or a status other than Online, falls back to
        /// restoring a sync backup, and that fallback is only tried when sync is enabled and a
        /// backup is available.
        /// </summary>
        private PrepareDatabaseResult HandleRestoringState()
        {
            try
            {
                IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

                Log.Info("Attempting to recover database from restoring state");
                databaseMaintenance.RecoverDatabaseInRestoringState();

                DatabaseStatus status = databaseMaintenance.GetDatabaseStatus();

                if (status == DatabaseStatus.Online)
                {
                    EnsureDatabaseIsMultiUser();

                    // continue to update database if required
                    return PrepareDatabaseResult.ContinueWithInitialisation;
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to recover database from restoring state", ex);
            }

            if (!MachineSettings.Instance.SyncEnabled)
            {
                return PrepareDatabaseResult.DatabaseUnusable;
            }

            if (HasSyncBackupToRestore())
            {
                return RestoreSyncedDatabase();
            }

            return PrepareDatabaseResult.DatabaseUnusable;
        }

        /// <summary>
        /// The drop is called with true. Its SqlException is rethrown only if the database still
        /// reports as existing afterwards, because a partially present database can fail the drop
        /// while being gone anyway.
        /// </summary>
        private void DropDatabaseWithMissingDatabaseFiles()
        {
            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

            try
            {
                databaseMaintenance.DropDatabaseIfExists(true);
            }
            catch (SqlException)
            {
                // An error may occur due to the database being in a partial state,
                // so ignore if the database does not appear to exist.
                if (databaseMaintenance.Exists())
                {
                    throw;
                }
            }
        }

        private PrepareDatabaseResult HandleDatabaseDoesNotExist()
        {
            // A sync backup, when one is available, takes priority over creating an empty
            // database.
            if (HasSyncBackupToRestore())
            {
                return RestoreSyncedDatabase();
            }

            PrepareDatabaseResult newDatabaseResult = CreateDatabase();
            // These two results mean no new database was created here, so they are passed straight
            // through without checking that a database is online.
            if (newDatabaseResult == PrepareDatabaseResult.WaitForSyncAtLogin ||
                newDatabaseResult == PrepareDatabaseResult.ErrorMovingToLocalDb)
            {
                return newDatabaseResult;
            }

            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

            // should be online now
            DatabaseStatus status = databaseMaintenance.GetDatabaseStatus();

            // CreateDatabase returned ContinueWithInitialisation, but the database is still
            // verified to be Online before carrying on.
            if (status != DatabaseStatus.Online)
            {
                Log.FatalFormat("Newly created database is not online. Status: '{0}'", status);
                return PrepareDatabaseResult.DatabaseUnusable;
            }

            return PrepareDatabaseResult.ContinueWithInitialisation;
        }

        /// <summary>
        /// Returns true only when sync is enabled, a sync state exists, its DownloadDatabase step
        /// has completed, and at least one of the downloaded or uploaded backup files exists. If
        /// both files are missing, the sync folder is deleted as a side effect.
        /// </summary>
        private bool HasSyncBackupToRestore()
        {
            if (!MachineSettings.Instance.SyncEnabled)
            {
                return false;
            }

            SyncState syncState = syncDataFolder.GetState();

            // No sync state required
            if (syncState == null)
            {
                return false;
            }

            bool hasSuccessfullyDownloadedDatabase = syncState.HasSuccessfullyCompletedStep(SyncStep.DownloadDatabase);
            if (!hasSuccessfullyDownloadedDatabase)
            {
                Log.Info("Sync was in progress, but had not reached the database step.");
                return false;
            }

            bool newDatabaseBackupExists = fileSystem.File.Exists(syncState.DownloadedDatabaseFile);
            bool originalDatabaseBackupExists = fileSystem.File.Exists(directoryManager.SyncUploadedDatabaseBackupPath);

            // sync is broken, so cannot do anything
            if (!newDatabaseBackupExists && !originalDatabaseBackupExists)
            {
                Log.Error("Both new and original sync database backups are missing. Deleting sync folder as it is invalid.");

                syncDataFolder.DeleteSyncFolder();

                return false;
            }

            // When only the uploaded original backup exists, the method still returns true and
            // only logs the missing download.
            if (!newDatabaseBackupExists)
            {
                Log.ErrorFormat("Saved sync state is invalid. Downloaded database file does not exist. Will attempt to restore original backup. File missing: '{0}'", syncState.DownloadedDatabaseFile);
            }

            return true;
        }

        /// <summary>
        /// Used after each path that leaves the database Online. A database found in single-user
        /// mode is switched to multi-user.
        /// </summary>
        private void EnsureDatabaseIsMultiUser()
        {
            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

            if (databaseMaintenance.IsDatabaseInSingleUserMode())
            {
                Log.Warn("The database is in single user mode. Attempting to change the mode to multi user.");
                databaseMaintenance.SetDatabaseModeToMultiUser();
            }
        }

        private bool HasClinicalDataFiles()
        {
            // True when HasAnySdrFiles finds any such file through the directory manager. This
            // decides whether a database with missing files may be dropped.
            return fileSystem.HasAnySdrFiles(directoryManager);
        }

        /// <summary>
        /// Callers reach this only after HasSyncBackupToRestore has returned true, which requires a
        /// non-null sync state. The null check guards against any other use.
        /// </summary>
        private PrepareDatabaseResult RestoreSyncedDatabase()
        {
            SyncState syncState = syncDataFolder.GetState();

            if (syncState == null)
            {
                throw new InvalidOperationException("Cannot restore the sync backup if not present");
            }

            try
            {
                syncLocalService.ReplaceDatabase(syncState.DownloadedDatabaseFile, syncState.DatabaseToDownload.NewDatabaseName);
                EnsureDatabaseIsMultiUser();

                return PrepareDatabaseResult.SyncBackupRestored;
            }
            catch (RestoreDatabaseException ex)
            {
                // If the original restore failed, but there was still a database to use, then continue
                // i.e. Incompatible newer database, but it doesn't need upgrading.
                Log.Error("Error restoring sync backup", ex);
                // A failed restore still counts as restored when the exception reports that a
                // usable database remains.
                if (ex.HasDatabase)
                {
                    return PrepareDatabaseResult.SyncBackupRestored;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error restoring sync backup", ex);
            }

            // Every failure not excused above ends here as DatabaseUnusable.
            Log.Fatal("Unable to restore sync backup.");
            return PrepareDatabaseResult.DatabaseUnusable;
        }

        /// <summary>
        /// With sync disabled, this always creates a standalone database. With sync enabled and a
        /// SqlCompact file present, it also creates a new database so the local upgrade can run.
        /// Otherwise the result comes from the LocalDB migrator: Success continues, NotRequired
        /// waits for sync at login, and Error is passed back to Run.
        /// </summary>
        private PrepareDatabaseResult CreateDatabase()
        {
            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

            if (MachineSettings.Instance.SyncEnabled)
            {
                if (fileSystem.File.Exists(directoryManager.SqlCompactEditionDatabaseFilePath))
                {
                    Log.Info("Syncing Connect has SqlCompact database exists. Creating new SQLExpress database to perform local data upgrade.");
                    databaseMaintenance.CreateDatabase();
                }
                else
                {
                    switch (localDbMigrator.MoveSqlExpressDatabaseToLocalDbIfRequired())
                    {
                        case SqlExpressToLocalDbMigrator.MoveDatabaseResult.Success: 
                            return PrepareDatabaseResult.ContinueWithInitialisation;
                        case SqlExpressToLocalDbMigrator.MoveDatabaseResult.NotRequired: 
                            Log.Info("Syncing Connect has no database to initialise.");
                            return PrepareDatabaseResult.WaitForSyncAtLogin;
                        case SqlExpressToLocalDbMigrator.MoveDatabaseResult.Error: 
                            return PrepareDatabaseResult.ErrorMovingToLocalDb;
                        default:
                            // Thrown for a MoveDatabaseResult value this switch does not handle.
                            // The exception is then caught in Run and becomes DatabaseUnusable.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                Log.Info("Creating new Standalone Connect database.");
                databaseMaintenance.CreateDatabase();
            }

            return PrepareDatabaseResult.ContinueWithInitialisation;
        }

        /// <summary>
        /// Run maps these values as follows: WaitForSyncAtLogin becomes Success, SyncBackupRestored
        /// becomes SyncDatabaseRestored after the full initialisation, and
        /// ContinueWithInitialisation goes through the full path to Success.
        /// </summary>
        private enum PrepareDatabaseResult
        {
            ContinueWithInitialisation,
            WaitForSyncAtLogin,
            DatabaseUnusable,
            SyncBackupRestored,
            ErrorMovingToLocalDb,
        }
    }
}
