namespace Silhouette.Api.Config
{
    /// <summary>
    /// Application settings specific to Silhouette Connect Standalone
    /// </summary>
    public interface IConnectSettings
    {
        /// <summary>
        /// Flag to indicate if this Silhouette is syncing with Central or not
        /// </summary>
        bool SyncEnabled { get; }
        
        /// <summary>
        /// The URL that this Silhouette Connect should trigger a sync against
        /// </summary>
        string SyncUrl { get; }
    }
}
