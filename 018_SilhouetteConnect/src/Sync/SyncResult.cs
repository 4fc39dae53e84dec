namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// Class to return the result of a sync
    /// </summary>
    public class SyncResult
    {
        /// <summary>
        /// errorMsg is optional and stays null when none is given.
        /// </summary>
        public SyncResult(SyncStepResult result, string? errorMsg=null)
        {
            SyncStepResult = result;
            ErrorMsg = errorMsg;
        }

        public SyncStepResult SyncStepResult { get; }
        public string? ErrorMsg { get; }
    }
}
