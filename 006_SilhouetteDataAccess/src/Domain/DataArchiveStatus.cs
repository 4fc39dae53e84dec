/*
 * Defines the data archive states, which are stored in the row's status field as their integer
 * values.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum DataArchiveStatus
    {
        /// <summary>
        /// CreateNew starts archives here, and CanRun returns true only for this state.
        /// </summary>
        Queued = 0,
        Completed = 1,
        Deleting = 2,
        PreparingForDownload = 3,
        Failed = 4
    }
}
