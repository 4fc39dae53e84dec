/*
 * Takes scheduled backups of the current client database into the backup directory and prunes old
 * ones according to organisation settings. PerformBackupIfRequired uses the dates in existing
 * backup file names to choose a weekly backup, a daily backup or none. It runs the backup with the
 * data access layer deinitialised and then deletes backup files older than their retention. Backup
 * file names hold an eight-digit yyyyMMdd date, a .d or .w suffix and a .bak extension, and the
 * same format is parsed back to recover each file's date and type.
 */
using System;
using System.Globalization;
using System.IO.Abstractions;
using Silhouette.Common.Util;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.Connect.Initialization;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Settings;
using Silhouette.Shared.Util;

namespace Silhouette.Connect.Services
{
    /// <summary>
    /// See the class for <see cref="IDatabaseBackupUtility"/> for a more detailed description.
    /// </summary>
    public class DatabaseBackupUtility : IDatabaseBackupUtility
    {
        /// <summary>
        /// These suffixes and the date format are shared by BuildBackupFilePath, which writes
        /// names, and BackupFileNamePattern, which reads them back, so a change here affects both
        /// sides.
        /// </summary>
        public const string WeeklyBackupFileSuffix = ".w";
        public const string DailyBackupFileSuffix = ".d";
        public const string BackupFileDateFormat = "yyyyMMdd";

        private readonly IDataAccessLayerInitialization dataAccessLayerInitialization;
        private readonly IClientDatabaseMaintenanceFactory databaseMaintenanceFactory;
        private readonly IFileSystem fileSystem;
        private readonly IConnectDirectoryManager directoryManager;
        private readonly IOrganisationSettingsFactory orgSettingsFactory;

        public DatabaseBackupUtility(
            IDataAccessLayerInitialization dataAccessLayerInitialization,
            IClientDatabaseMaintenanceFactory databaseMaintenanceFactory,
            IFileSystem fileSystem,
            IConnectDirectoryManager directoryManager,
            IOrganisationSettingsFactory orgSettingsFactory)
        {
            this.dataAccessLayerInitialization = dataAccessLayerInitialization ?? throw new ArgumentNullException(nameof(dataAccessLayerInitialization));
            this.databaseMaintenanceFactory = databaseMaintenanceFactory ?? throw new ArgumentNullException(nameof(databaseMaintenanceFactory));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.orgSettingsFactory = orgSettingsFactory ?? throw new ArgumentNullException(nameof(orgSettingsFactory));
        }

        /// <summary>
        /// Old backups are cleared on every call, including when no backup was needed; an exception
        /// thrown by PerformBackup propagates and skips the clean-up.
        /// </summary>
        public void PerformBackupIfRequired()
        {
            var backupState = IsDatabaseBackupRequired();
            if (backupState == null)
            {
                Log.Debug("Database backup is not required.");
            }
            else if (backupState == BackupType.Weekly)
            {
                Log.Info("Performing weekly database backup.");
                PerformBackup(BackupType.Weekly);
            }
            else if (backupState == BackupType.Daily)
            {
                Log.Info("Performing daily database backup.");
                PerformBackup(BackupType.Daily);
            }

            ClearOutOldBackupFiles();
        }

        /// <summary>
        /// Returns null when backups are disabled or nothing is due. Weekly takes priority: it is
        /// due when weekly retention is non-zero and either no weekly file exists or the newest one
        /// falls in an earlier week than today, as judged by DateUtils.GetFirstDayOfWeek.
        /// </summary>
        private BackupType? IsDatabaseBackupRequired()
        {
            OrganisationSettings orgSettings = orgSettingsFactory.Resolve();
            if (!orgSettings.ConnectDatabaseBackupEnabled)
            {
                return null;
            }

            var today = SystemTime.Now();
            var lastWeeklyBackup = GetLastBackupDate(BackupType.Weekly);

            var weeklyBackupRequiredThisWeek = orgSettings.KeepWeeklyBackupsForWeeks != 0 &&
                                               (lastWeeklyBackup == null ||
                                                DateUtils.GetFirstDayOfWeek(lastWeeklyBackup.Value) < DateUtils.GetFirstDayOfWeek(today));
            if (weeklyBackupRequiredThisWeek)
            {
                return BackupType.Weekly;
            }

            var lastDailyBackup = GetLastBackupDate(BackupType.Daily);

            // Dates parsed from file names carry no time, so comparing with today.Date makes a
            // daily backup due once per calendar day. Example: if the newest daily file is dated
            // yesterday and a weekly file is dated today, no daily backup is taken.
            var dailyBackupRequired = (lastDailyBackup == null || lastDailyBackup.Value < today.Date) &&
                                      !(lastWeeklyBackup != null && lastWeeklyBackup.Value == today.Date);
            if (dailyBackupRequired)
            {
                return BackupType.Daily;
            }

            return null;
        }

        /// <summary>
        /// Returns false without backing up when the database is not Online. The data access layer
        /// is deinitialised during the backup and reinitialised in the finally block only if it was
        /// initialised on entry, so a layer that started uninitialised stays that way.
        /// </summary>
        private bool PerformBackup(BackupType backupType)
        {
            var initialised = false;

            try
            {
                initialised = dataAccessLayerInitialization.Initialised;
                if (initialised)
                {
                    dataAccessLayerInitialization.Deinitialise();
                }

                var databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

                var databaseStatus = databaseMaintenance.GetDatabaseStatus();
                if (databaseStatus != DatabaseStatus.Online)
                {
                    Log.ErrorFormat("Unable to backup database as it was not online. Status: '{0}'", databaseStatus);
                    return false;
                }

                // The backup directory is created if missing before the file path inside it is
                // built.
                fileSystem.Directory.CreateDirectory(directoryManager.DatabaseBackupDirectory);
                string backupFilePath = BuildBackupFilePath(backupType);
                databaseMaintenance.BackupDatabase(backupFilePath);
            }
            finally
            {
                if (initialised)
                {
                    // Ensure a re-connect to the database
                    dataAccessLayerInitialization.InitialiseIfRequired();
                }
            }

            return true;
        }

        private void ClearOutOldBackupFiles()
        {
            var backupDirectory = fileSystem.DirectoryInfo.New(directoryManager.DatabaseBackupDirectory);
            if (!backupDirectory.Exists)
            {
                return;
            }

            // Only files with a .bak extension, matched case-insensitively, are considered; other
            // files are left alone.
            var files = backupDirectory.GetFiles();
            foreach (var file in files)
            {
                if (file.Extension.Equals(".bak", StringComparison.OrdinalIgnoreCase))
                {
                    var (backupDate, backupType) = GetBackupInfoFromFilename(file.Name);
                    if (backupDate != null && backupType != null && LessThanKeepTime(backupDate.Value, backupType.Value))
                    {
                        Log.InfoFormat("Deleting backup '{0}'", file.Name);
                        fileSystem.File.Delete(file.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Example: a daily backup is named with today's date in yyyyMMdd form followed by .d.bak,
        /// and a weekly one ends in .w.bak, inside DatabaseBackupDirectory.
        /// </summary>
        private string BuildBackupFilePath(BackupType backupType)
        {
            var today = SystemTime.Now();
            var backupFileName = today.ToString(BackupFileDateFormat, CultureInfo.InvariantCulture) +
                                 (backupType == BackupType.Daily ? DailyBackupFileSuffix : WeeklyBackupFileSuffix) + ".bak";

            return fileSystem.Path.Combine(directoryManager.DatabaseBackupDirectory, backupFileName);
        }

        /// <summary>
        /// Group 1 holds the date and group 2 the suffix, and any suffix other than the daily one
        /// is treated as weekly. A name that does not match, or whose date does not parse, falls
        /// back to the file's last write date and counts as daily, so such files take part in both
        /// the daily due check and daily retention.
        /// </summary>
        private (DateTime? backupDate, BackupType? backupType) GetBackupInfoFromFilename(string filename)
        {
            var match = System.Text.RegularExpressions.Regex.Match(filename, BackupFileNamePattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (match.Success && match.Groups.Count == 3 && DateTime.TryParseExact(match.Groups[1].Value, BackupFileDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateParsedFromFilename))
            {
                var (parsedBackupDate, parsedBackupType) = match.Groups[2].Value == DailyBackupFileSuffix
                    ? (dateParsedFromFilename, BackupType.Daily)
                    : (dateParsedFromFilename, BackupType.Weekly);

                return (parsedBackupDate, parsedBackupType);
            }

            // Developer only legacy support:
            // For legacy backup files the date will be the write time and they will always be daily files
            var fileSystemInfo = fileSystem.File.GetLastWriteTime(fileSystem.Path.Combine(directoryManager.DatabaseBackupDirectory, filename));
            return (fileSystemInfo.Date, BackupType.Daily);
        }

        /// <summary>
        /// Scans every .bak file and keeps the latest date among those of the requested type;
        /// returns null when the directory or matching files are missing.
        /// </summary>
        private DateTime? GetLastBackupDate(BackupType backupType)
        {
            var backupDirectory = fileSystem.DirectoryInfo.New(directoryManager.DatabaseBackupDirectory);
            if (!backupDirectory.Exists)
            {
                return null;
            }

            DateTime? lastBackupDate = null;
            var files = backupDirectory.GetFiles("*.bak");
            foreach (var file in files)
            {
                var (date, type) = GetBackupInfoFromFilename(file.Name);
                if (date != null && type == backupType)
                {
                    if (lastBackupDate == null || lastBackupDate < date)
                    {
                        lastBackupDate = date;
                    }
                }
            }

            return lastBackupDate;
        }

        /// <summary>
        /// Returns true when the file is past retention. Because the file date is midnight, with
        /// KeepDailyBackupsForDays at 7 a daily file dated seven days ago expires as soon as today
        /// passes midnight, so daily files from today and the six days before survive; weekly
        /// retention is the week count times 7 days.
        /// </summary>
        private bool LessThanKeepTime(DateTime backupDate, BackupType backupType)
        {
            OrganisationSettings orgSettings = orgSettingsFactory.Resolve();
            var dailyBackupRetention = orgSettings.KeepDailyBackupsForDays;
            var weeklyBackupRetentionInWeeks = orgSettings.KeepWeeklyBackupsForWeeks;
            var today = SystemTime.Now();
            if ((backupType == BackupType.Daily && backupDate.AddDays(dailyBackupRetention) < today) ||
                (backupType == BackupType.Weekly && backupDate.AddDays(weeklyBackupRetentionInWeeks * 7) < today))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The doubled braces in this interpolated string produce a literal quantifier, so the
        /// pattern reads eight digits, then the daily or weekly suffix, then .bak at the end of the
        /// name.
        /// </summary>
        private string BackupFileNamePattern => $@"^(\d{{{8}}})({DailyBackupFileSuffix}|{WeeklyBackupFileSuffix}).bak$";
    }
}
