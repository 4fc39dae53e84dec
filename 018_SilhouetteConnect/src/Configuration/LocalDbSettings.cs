namespace Silhouette.Connect.Configuration
{
    using Silhouette.Shared.Settings;

    /// <summary>
    /// The LocalDB instance used when syncing, stored in the machine settings.
    /// </summary>
    public class LocalDbSettings : ILocalDbSettings
    {
        public string Version { get; set; } = "13.0";

        public string InstanceName { get; set; } = "SilhouetteConnect";
    }
}
