namespace Silhouette.Connect.Services
{
    /// <summary>
    /// Makes the daily and weekly backups of the client database.
    /// </summary>
    public interface IDatabaseBackupUtility
    {
        void PerformBackupIfRequired();
    }
}
