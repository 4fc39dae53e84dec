using NodaTime;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Maintenance operations for the client database, including backup, restore, attach, detach
    /// and user-mode changes.
    /// </summary>
    public interface IClientDatabaseMaintenance
    {
        string DatabaseName { get; }

        void CreateDatabase();

        void DisableNonClusteredIndexes();

        void RebuildNonClusteredIndexes();

        void BackupDatabase(string destination);

        void RestoreDatabase(string backUpFilePath);

        /// <summary>
        /// Defaults to switching the database to single-user mode before dropping it, so that open
        /// connections do not block the drop.
        /// </summary>
        void DropDatabaseIfExists(bool setSingleUser = true);

        DatabaseStatus GetDatabaseStatus();

        /// <summary>
        /// The upgrade flag lets callers clear data as part of an upgrade.
        /// </summary>
        void DeleteAllData(bool upgrade = false);

        void DetachDatabase();

        bool Exists();

        /// <summary>
        /// Check whether the Database Files exist on the file system.
        /// </summary>
        /// <returns>True if the Database Files exist, false if they do not exist or the Sql Server Instance is not running. </returns>
        bool DatabaseFilesExist();

        /// <summary>
        /// Delete the Database Files from the file system.
        /// </summary>
        void DeleteDatabaseFiles();

        bool IsDatabaseInSingleUserMode();

        void SetDatabaseModeToMultiUser();

        string SqlServerInstanceVersion();

        bool SqlInstanceIsConnectable();

        /// <summary>
        /// Brings a database that is left in the restoring state back online.
        /// </summary>
        void RecoverDatabaseInRestoringState();

        void AttachDatabase();

        /// <summary>
        /// Reports whether the current login is a member of the sysadmin role, which operations
        /// such as create, drop, attach and restore may require.
        /// </summary>
        bool CurrentLoginIsMemberOfSysAdminRole();
    }
}
