namespace Silhouette.Shared.Settings
{
    /// <summary>
    /// SQL LocalDB Settings.
    /// </summary>
    public interface ILocalDbSettings
    {
        /// <summary>
        /// The LocalDb Version e.g "11.0"
        /// </summary>
        string Version { get; }
        
        /// <summary>
        /// The LocalDb Instance Name
        /// </summary>
        string InstanceName { get; }
    }
}
