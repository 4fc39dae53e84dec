namespace Silhouette.Common.Threading
{
    public interface IAsyncProcessHost
    {
        /// <summary>
        /// The monitor that reports the progress of the asynchronous process.
        /// </summary>
        IAsyncProcessProgressMonitor ProgressMonitor { get; }
    }
}
