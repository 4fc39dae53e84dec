namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Extension methods for the DataArchive related enumerations.
    /// </summary>
    public static class DataArchiveStatusExtensions
    {
        /// <summary>
        /// Instructs whether a DataArchive can be ran.
        /// </summary>
        /// <param name="status">The associated <see cref="DataArchiveStatus"/> for the DataArchive object which is being checked.</param>
        /// <returns>Returns true if data archives can be run, otherwise it returns false.</returns>
        public static bool CanRun(this DataArchiveStatus status)
        {
            // Only Queued archives may run; Completed, Deleting, PreparingForDownload and Failed
            // all return false, as does any undefined stored value.
            return status == DataArchiveStatus.Queued;
        }
    }
}
