namespace Silhouette.Connect.Configuration
{
    using Silhouette.Shared;

    /// <summary>
    /// The file and directory paths of SilhouetteConnect.
    /// </summary>
    public interface IConnectDirectoryManager : IDirectoryManager
    {
        string LogsDirectory { get; }

        /// <summary>
        /// Per-user or common, depending on the DirectoryManagerMode the manager was made with.
        /// </summary>
        string ProgramDataFolder { get; }

        string ClinicalDataFolder { get; }

        string SettingsDirectory { get; }

        string CommonSettingsDirectory { get; }

        string OutlineModelDirectory { get; }

        string CustomFilesDirectory { get; }

        string CefCachePath { get; }

        string CabInstallDirectory { get; }

        string SqlCompactEditionDatabaseFilePath { get; }

        string ReportsPath { get; }

        string DatabaseBackupDirectory { get; }

        string SyncFolder { get; }

        string SyncUploadedDatabaseBackupPath { get; }

        string SyncUploadedDatabaseBackupZipPath { get; }

        string TempFileFolder { get; }

        string LicenseFilePath { get; }

        string ClientCodeInitFilePath { get; }

        string MachineSettingsFilePath { get; }

        string OrganisationSettingsFilePath { get; }

        string SyncVerificationSettingsFilePath { get; }

        void CreateDirectoryStructure();
    }
}
