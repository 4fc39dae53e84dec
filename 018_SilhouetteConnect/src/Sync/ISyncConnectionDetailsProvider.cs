namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// The sync server address and proxy from the machine settings.
    /// </summary>
    public interface ISyncConnectionDetailsProvider
    {
        SyncConnectionDetails GetSyncConnectionDetails();
    }
}
