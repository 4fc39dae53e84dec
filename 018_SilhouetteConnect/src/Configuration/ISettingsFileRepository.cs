namespace Silhouette.Connect.Configuration
{
    /// <summary>
    /// Reads and writes the sync verification settings file.
    /// </summary>
    public interface ISettingsFileRepository
    {
        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        SyncVerificationSettings GetSyncVerificationSettings();

        void SaveSyncVerificationSettings(SyncVerificationSettings settings);
    }
}
