/*
 * Resets, deletes, archives and prunes the clinical data, settings and database files that the
 * application keeps on disk and in its SQL instances. Each folder-level operation runs once for
 * the common data folder and then once for the user data folder, as supplied by the
 * DirectoryManagers sequence. Deleting and archiving first deinitialise the database layer. They
 * then drop or detach each database whose files exist, starting and stopping its SQL instance
 * around that action, and only afterwards touch the folders. Reset, delete and archive report
 * failure through a bool or a result code and stop at the first failing folder, while the two
 * clean-up methods log errors and carry on.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Silhouette.Api.Config;
using Silhouette.Common.Util;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Util;

namespace Silhouette.Connect.Services
{
    public class ClinicalDataHelper : IClinicalDataHelper
    {
        private readonly IApplicationSettings applicationSettings;
        private readonly IClinicalExportRepository clinicalExportRepository;
        private readonly IDatabaseInstanceManagerFactory databaseInstanceManagerFactory;
        private readonly IConnectDirectoryManagerFactory directoryManagerFactory;
        private readonly IFileSystem fileSystem;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException naming it, so
        /// the readonly fields never hold a null collaborator.
        /// </summary>
        public ClinicalDataHelper(
            IClinicalExportRepository clinicalExportRepository,
            IApplicationSettings applicationSettings,
            IFileSystem fileSystem,
            IConnectDirectoryManagerFactory directoryManagerFactory,
            IDatabaseInstanceManagerFactory databaseInstanceManagerFactory)
        {
            this.clinicalExportRepository = clinicalExportRepository ?? throw new ArgumentNullException(nameof(clinicalExportRepository));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.directoryManagerFactory = directoryManagerFactory ?? throw new ArgumentNullException(nameof(directoryManagerFactory));
            this.databaseInstanceManagerFactory = databaseInstanceManagerFactory ?? throw new ArgumentNullException(nameof(databaseInstanceManagerFactory));
        }

        /// <summary>
        /// Yields new directory managers from the factory, common data folder first and user data
        /// folder second, creating them afresh on every enumeration rather than caching them.
        /// </summary>
        private IEnumerable<IConnectDirectoryManager> DirectoryManagers
        {
            get
            {
                yield return directoryManagerFactory.Create(DirectoryManagerMode.CommonDataFolder);
                yield return directoryManagerFactory.Create(DirectoryManagerMode.UserDataFolder);
            }
        }

        /// <summary>
        /// Returns true when every step finished and false when any step threw; the exception is
        /// logged and any folders not yet processed are left as they were.
        /// </summary>
        public bool ResetSystemSettingsToDefault(bool deleteLicense, bool resetMachineSettings = false)
        {
            try
            {
                // This runs before the folders are processed; with the flag set, DeleteSystemFiles
                // then also removes the whole settings directory instead of sparing the machine
                // settings file.
                if (resetMachineSettings)
                {
                    MachineSettings.ResetToDefaultAndDeleteFile();
                }

                foreach (var directoryManager in DirectoryManagers)
                {
                    DeleteSystemFiles(directoryManager, deleteLicense, resetMachineSettings);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error deleting system file", ex);
                return false;
            }
        }

        /// <summary>
        /// Removes the databases first and the folders second; a database failure returns
        /// ErrorDeletingDatabase before any file is touched.
        /// </summary>
        public DeleteClinicalDataResult DeleteClinicalData()
        {
            try
            {
                if (DatabaseInitialiser.Initialised)
                {
                    DatabaseInitialiser.Deinitialise();
                }

                DropAllDatabases();
            }
            catch (Exception ex)
            {
                Log.Error("Error deleting database", ex);
                return DeleteClinicalDataResult.ErrorDeletingDatabase;
            }

            // Folders are processed in DirectoryManagers order and the first non-success result is
            // returned as is, so a failure in the common folder leaves the user folder untouched.
            foreach (var directoryManager in DirectoryManagers)
            {
                var deleteResult = DeleteClinicalData(directoryManager);
                if (deleteResult != DeleteClinicalDataResult.Success)
                {
                    return deleteResult;
                }
            }

            return DeleteClinicalDataResult.Success;
        }

        /// <summary>
        /// Follows the same order as DeleteClinicalData but detaches the databases instead of
        /// dropping them and renames each clinical data folder instead of deleting it; a detach
        /// failure returns ErrorDetachingDatabase before any folder is touched.
        /// </summary>
        public ArchiveClinicalDataResult ArchiveClinicalData()
        {
            try
            {
                if (DatabaseInitialiser.Initialised)
                {
                    DatabaseInitialiser.Deinitialise();
                }

                DetachAllDatabases();
            }
            catch (Exception ex)
            {
                Log.Error("Error detaching database", ex);
                return ArchiveClinicalDataResult.ErrorDetachingDatabase;
            }

            // As with deletion, the first failing folder stops the loop and its result is
            // returned.
            foreach (var directoryManager in DirectoryManagers)
            {
                var archiveResult = ArchiveClinicalData(directoryManager);
                if (archiveResult != ArchiveClinicalDataResult.Success)
                {
                    return archiveResult;
                }
            }

            return ArchiveClinicalDataResult.Success;
        }

        /// <summary>
        /// Deletes exports older than MaximumAgeOfExportedDataInDays from the configured export
        /// directory and does nothing when that directory is missing; any failure is logged as a
        /// warning and not rethrown.
        /// </summary>
        public void CleanUpExportedClinicalData()
        {
            try
            {
                var fullPath = applicationSettings.GetClinicalExportDirectory();
                if (fileSystem.Directory.Exists(fullPath))
                {
                    clinicalExportRepository.DeleteClinicalExports(applicationSettings.MaximumAgeOfExportedDataInDays, fullPath);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("An error occurred while cleaning up exported data files.", ex);
            }
        }

        public void CleanUpOldInstanceData()
        {
            // Worked example: with MaximumAgeOfOldInstanceDataInDays at 30, a Data_ folder created
            // 31 days ago has an earlier date than the threshold and is removed, while one created
            // exactly 30 days ago has the same date and is kept.
            var currentDate = SystemTime.Now();
            var pastDateThresholdDate = currentDate.AddDays(-MachineSettings.Instance.MaximumAgeOfOldInstanceDataInDays);
            // The comparison uses calendar dates only, so the time of day of creation does not
            // matter, and a setting of 0 selects every Data_ folder regardless of age. The query
            // is lazy, so directories are enumerated inside the foreach, and errors raised while
            // enumerating are not caught here.
            var oldFilesToRemove =
                from directoryManager in DirectoryManagers
                from dataArchiveDirectory in GetDataArchiveDirectories(directoryManager.ProgramDataFolder)
                where dataArchiveDirectory.CreationTime.Date < pastDateThresholdDate.Date || MachineSettings.Instance.MaximumAgeOfOldInstanceDataInDays == 0
                select dataArchiveDirectory;

            foreach (var oldData in oldFilesToRemove)
            {
                // A failed delete is logged and the loop moves on, so one folder that cannot be
                // removed does not stop the rest.
                try
                {
                    oldData.Delete(true);
                    Log.InfoFormat("Old data folder '{0}' has been removed.", oldData.FullName);
                }
                catch (Exception ex)
                {
                    Log.Error("An error occurred while cleaning up Old Instance data.", ex);
                }
            }
        }

        /// <summary>
        /// Returns the immediate subdirectories whose names start with Data_, or an empty sequence
        /// when the program data folder does not exist; the result is enumerated lazily by the
        /// caller.
        /// </summary>
        private IEnumerable<IDirectoryInfo> GetDataArchiveDirectories(string programDataFolder)
        {
            if (!fileSystem.Directory.Exists(programDataFolder))
            {
                return new IDirectoryInfo[0];
            }

            var directory = fileSystem.DirectoryInfo.New(programDataFolder);
            return directory.EnumerateDirectories("Data_*");
        }

        private void DropAllDatabases()
        {
            // Each database with files on disk is dropped; RunActionOnDatabase starts and stops
            // its SQL instance around the drop.
            RunActionOnDatabase(database => database.DropDatabaseIfExists(true));
        }

        private void DetachAllDatabases()
        {
            RunActionOnDatabase(database =>
            {
                // Only databases reporting Exists are detached; for the others the instance is
                // still started and stopped.
                if (database.Exists())
                {
                    database.DetachDatabase();
                }
            });
        }

        /// <summary>
        /// Runs the action once per resolved database instance whose database files exist;
        /// instances without files are skipped and never started. The SQL instance is stopped in
        /// the finally block even when the action throws, and the exception then propagates, ending
        /// the loop so later instances are not processed.
        /// </summary>
        private void RunActionOnDatabase(Action<IClientDatabaseMaintenance> action)
        {
            foreach (var databaseInstanceManager in databaseInstanceManagerFactory.ResolveAll())
            {
                var databaseMaintenance = databaseInstanceManager.GetDatabaseMaintenance();
                if (databaseMaintenance.DatabaseFilesExist())
                {
                    try
                    {
                        // A false result is turned into an ApplicationException, so the caller's
                        // catch reports it as a database error.
                        if (!databaseInstanceManager.EnsureSqlInstanceIsRunning())
                        {
                            throw new ApplicationException("SQL Instance is not connectable");
                        }

                        action(databaseMaintenance);
                    }
                    finally
                    {
                        databaseInstanceManager.StopSqlInstance();
                    }
                }
            }
        }

        /// <summary>
        /// Renames the clinical data folder to a free numbered sibling after deleting the export
        /// directory; a missing clinical data folder counts as success with nothing done.
        /// </summary>
        private ArchiveClinicalDataResult ArchiveClinicalData(IConnectDirectoryManager directoryManager)
        {
            var clinicalDataFolderPath = directoryManager.ClinicalDataFolder;
            if (!fileSystem.Directory.Exists(clinicalDataFolderPath))
            {
                return ArchiveClinicalDataResult.Success;
            }

            var dataArchiveFolder = clinicalDataFolderPath;
            // Finds the first unused suffix, and because the folder itself exists the loop runs at
            // least once: a folder named Clinical with Clinical_1 already present is moved to
            // Clinical_2.
            var i = 0;
            while (fileSystem.Directory.Exists(dataArchiveFolder))
            {
                dataArchiveFolder = clinicalDataFolderPath + "_" + ++i;
            }

            try
            {
                // Exported data is deleted rather than archived, and this happens before the move,
                // so a failed move still leaves the exports gone.
                var exportFolderPath = directoryManager.GetClinicalExportDirectory();
                if (fileSystem.Directory.Exists(exportFolderPath))
                {
                    fileSystem.Directory.Delete(exportFolderPath, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error deleting exported data", ex);
                return ArchiveClinicalDataResult.ErrorDeletingExportedData;
            }

            try
            {
                // Any exception from the move is reported as ErrorMovingFiles.
                fileSystem.Directory.Move(directoryManager.ClinicalDataFolder, dataArchiveFolder);
            }
            catch (Exception)
            {
                return ArchiveClinicalDataResult.ErrorMovingFiles;
            }

            return ArchiveClinicalDataResult.Success;
        }

        /// <summary>
        /// Removes per-folder customisations: the customer logo, the report template directory, the
        /// settings files and, when asked, the license file. Each item is checked for existence
        /// first, so missing items are skipped, and any other IO exception propagates to
        /// ResetSystemSettingsToDefault.
        /// </summary>
        private void DeleteSystemFiles(IConnectDirectoryManager directoryManager, bool deleteLicense, bool resetMachineSettings)
        {
            var logoPath = directoryManager.GetCustomerLogoPath();
            if (fileSystem.File.Exists(logoPath))
            {
                fileSystem.File.Delete(logoPath);
            }

            var templatePath = directoryManager.GetReportTemplateDirectory();
            if (fileSystem.Directory.Exists(templatePath))
            {
                fileSystem.Directory.Delete(templatePath, true);
            }

            // Reset settings
            if (fileSystem.Directory.Exists(directoryManager.SettingsDirectory))
            {
                if (resetMachineSettings)
                {
                    // Everything in directory deleted outright
                    fileSystem.Directory.Delete(directoryManager.SettingsDirectory, true);
                }
                else
                {
                    // Just do everything except the machine settings file
                    var contents = fileSystem.Directory.GetFiles(directoryManager.SettingsDirectory)
                        .Where(file => !file.EndsWith("MachineSettings.xml"));
                    // Only files directly in the settings directory are removed. The filter keeps
                    // any file whose path ends with MachineSettings.xml, using a case-sensitive
                    // match, and subdirectories are not touched.
                    foreach (var file in contents)
                    {
                        fileSystem.File.Delete(file);
                    }
                }
            }

            // Delete license if applicable
            if (deleteLicense && fileSystem.File.Exists(directoryManager.LicenseFilePath))
            {
                fileSystem.File.Delete(directoryManager.LicenseFilePath);
            }
        }

        /// <summary>
        /// Deletes all Data_ archive folders and then the clinical data folder itself, each in its
        /// own try so that the result says which stage failed; a failure while deleting archives
        /// leaves the clinical data folder in place.
        /// </summary>
        private DeleteClinicalDataResult DeleteClinicalData(IConnectDirectoryManager directoryManager)
        {
            try
            {
                var dataArchiveDirectories = GetDataArchiveDirectories(directoryManager.ProgramDataFolder);
                foreach (var dataArchiveDirectory in dataArchiveDirectories)
                {
                    Log.InfoFormat("Deleting archive directory: '{0}'", dataArchiveDirectory.FullName);
                    dataArchiveDirectory.Delete(true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error deleting clinical data archive", ex);
                return DeleteClinicalDataResult.ErrorDeletingClinicalDataArchive;
            }

            try
            {
                if (fileSystem.Directory.Exists(directoryManager.ClinicalDataFolder))
                {
                    Log.InfoFormat("Deleting clinical data folder '{0}'", directoryManager.ClinicalDataFolder);
                    fileSystem.Directory.Delete(directoryManager.ClinicalDataFolder, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error deleting clinical data", ex);
                return DeleteClinicalDataResult.ErrorDeletingClinicalData;
            }

            return DeleteClinicalDataResult.Success;
        }
    }
}
