namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// The folder that holds the files and the saved state of a sync in progress.
    /// </summary>
    public interface ISyncDataFolder
    {
        void CreateSyncFolder();

        void DeleteSyncFolder();

        void SaveState(SyncState state);

        /// <summary>
        /// Returns null when no state is saved.
        /// </summary>
        SyncState? GetState();
    }
}
