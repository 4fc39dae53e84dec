/*
 * Declares per-step progress callbacks: started, a numeric update, and completed with an optional
 * result and message.
 */
namespace Silhouette.Connect.Sync;

public interface ISynchronisationProgressReporter
{
    void TaskStarted(SyncStep step);
    void TaskUpdate(SyncStep step, int progress);
    void TaskCompleted(SyncStep step, SyncStepResult? result, string message = null);
}
