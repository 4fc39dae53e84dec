/*
 * Export job states; Error and Complete are aliases of Failed and Completed and add no values.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum ClinicalExportStatus
    {
        Queued = 0,
        Running = 1,
        Failed = 2,
        Cancelled = 3,
        Completed = 4,
        Error = Failed,
        Complete = Completed
    }
}
