namespace Silhouette.Connect.Services
{
    /// <summary>
    /// The kind of automatic database backup, which sets its file name suffix and how long it is kept.
    /// </summary>
    public enum BackupType
    {
        Daily,
        Weekly,
    }
}
