namespace Silhouette.Connect.Sync
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the steps of one sync with the server, starting from the given state.
    /// </summary>
    public interface IDatabaseSynchroniserV2
    {
        Task<SyncResult> Synchronise(
            ISynchronisationProgressReporter progressReporter,
            SyncConnectionDetails connectionDetails,
            SyncState state,
            CancellationToken cancellationToken);
    }
}
