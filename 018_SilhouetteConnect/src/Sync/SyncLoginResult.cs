/*
 * Immutable login outcome: a step result plus an optional custom message, which is null when none
 * is supplied.
 */
namespace Silhouette.Connect.Sync
{
    public sealed class SyncLoginResult
    {
        public SyncLoginResult(SyncStepResult result, string customMessage = null)
        {
            Result = result;
            CustomMessage = customMessage;
        }
        
        public SyncStepResult Result { get; }

        public string CustomMessage { get; }
    }
}
