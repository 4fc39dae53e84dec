/*
 * Archive job states, with Queued as zero; Success equals Completed, which is four.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum DataArchiveStatus
    {
        Queued = 0,
        Running = 1,
        Failed = 2,
        Cancelled = 3,
        Completed = 4,
        Success = Completed
    }
}
