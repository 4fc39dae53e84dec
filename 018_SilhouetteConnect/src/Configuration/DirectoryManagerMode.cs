namespace Silhouette.Connect.Configuration
{
    /// <summary>
    /// Which program data folder a <see cref="DirectoryManager"/> uses.
    /// </summary>
    public enum DirectoryManagerMode
    {
        /// <summary>The per-user folder when sync is enabled in the machine settings, else the common folder.</summary>
        MachineSettingsValue,

        /// <summary>Always the common (all users) folder.</summary>
        CommonDataFolder,

        /// <summary>Always the per-user folder.</summary>
        UserDataFolder,
    }
}
