/*
 * Moves a sync-enabled client database from SQL Express to LocalDB. If sync is enabled and SQL
 * Express database files exist, it backs the database up into the common data folder's backup
 * directory, restores that backup through a LocalDB maintenance object, and then drops the SQL
 * Express database. Each step asks the factory for a maintenance object of the matching
 * ClientDatabaseType. Any exception along the way becomes MoveDatabaseResult.Error instead of
 * propagating.
 */
using log4net;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.DataAccess.Framework;
using System;
using System.IO.Abstractions;

namespace Silhouette.Connect.Initialization
{
    public class SqlExpressToLocalDbMigrator : ISqlExpressToLocalDbMigrator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SqlExpressToLocalDbMigrator));
        /// <summary>
        /// Every migration uses this same file name, so a file left by an earlier run is deleted
        /// before the new backup is written.
        /// </summary>
        private const string DatabaseBackupFilename = "pre_localdb_migration.bak";

        private readonly IClientDatabaseMaintenanceFactory databaseMaintenanceFactory;
        private readonly IConnectDirectoryManagerFactory directoryManagerFactory;
        private readonly IFileSystem fileSystem;

        public SqlExpressToLocalDbMigrator(IClientDatabaseMaintenanceFactory databaseMaintenanceFactory, IConnectDirectoryManagerFactory directoryManagerFactory, IFileSystem fileSystem)
        {
            this.databaseMaintenanceFactory = databaseMaintenanceFactory ?? throw new ArgumentNullException(nameof(databaseMaintenanceFactory));
            this.directoryManagerFactory = directoryManagerFactory ?? throw new ArgumentNullException(nameof(directoryManagerFactory));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public MoveDatabaseResult MoveSqlExpressDatabaseToLocalDbIfRequired()
        {
            if (!IsSqlExpressDatabaseMoveRequired())
            {
                return MoveDatabaseResult.NotRequired;
            }

            try
            {
                // Creating the backup directory happens inside the try block, so a failure there
                // is also reported as Error.
                string backupPath = GetDatabaseBackupPath();

                if (fileSystem.File.Exists(backupPath))
                {
                    Log.Info("Deleting existing SQL Express migration backup.");

                    fileSystem.File.Delete(backupPath);
                }

                Log.Info("Creating backup of SQL Express database.");
                TakeSqlExpressBackup(backupPath);

                Log.Info("Restoring database to Local DB.");
                // The SQL Express database is dropped only after the restore succeeds. If the
                // backup or the restore throws, the original database stays in place and Error is
                // returned.
                RestoreBackupToLocalDb(backupPath);

                Log.Info("Dropping old SQL Express database.");
                RemoveSqlExpressDatabase();

                return MoveDatabaseResult.Success;
            }
            catch (Exception ex)
            {
                Log.Error("Error moving database to localdb", ex);
                return MoveDatabaseResult.Error;
            }
        }

        private bool IsSqlExpressDatabaseMoveRequired()
        {
            if (!MachineSettings.Instance.SyncEnabled)
            {
                Log.Debug("Sync is not enabled");
                return false;
            }

            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.SqlExpress);
            // Whether to migrate is decided by the files on disk. TakeSqlExpressBackup separately
            // requires the database to be registered, and if it is not, its ApplicationException
            // turns into Error.
            return databaseMaintenance.DatabaseFilesExist();
        }

        private void RemoveSqlExpressDatabase()
        {
            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.SqlExpress);
            databaseMaintenance.DropDatabaseIfExists(true);
        }

        private void TakeSqlExpressBackup(string backupPath)
        {
            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.SqlExpress);

            if (!databaseMaintenance.Exists())
            {
                throw new ApplicationException("Unable to backup database as it does not exist on the SQL Express instance.");
            }

            databaseMaintenance.BackupDatabase(backupPath);
        }

        private void RestoreBackupToLocalDb(string backupPath)
        {
            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.LocalDb);
            databaseMaintenance.RestoreDatabase(backupPath);
        }

        private string GetDatabaseBackupPath()
        {
            IConnectDirectoryManager directoryManager = directoryManagerFactory.Create(DirectoryManagerMode.CommonDataFolder);

            // Creates the backup directory when it is missing, so the backup has a folder to write
            // into.
            fileSystem.Directory.CreateDirectory(directoryManager.DatabaseBackupDirectory);

            return fileSystem.Path.Combine(directoryManager.DatabaseBackupDirectory, DatabaseBackupFilename);
        }

        /// <summary>
        /// DatabaseInitialization.CreateDatabase maps these values: Success continues
        /// initialisation, NotRequired waits for sync at login, and Error becomes
        /// ErrorMovingToLocalDb.
        /// </summary>
        public enum MoveDatabaseResult
        {
            Success,
            NotRequired,
            Error,
        }
    }
}
