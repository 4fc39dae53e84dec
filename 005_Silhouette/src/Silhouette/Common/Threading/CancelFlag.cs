namespace Silhouette.Common.Threading
{
    /// <summary>
    /// Shared between an asynchronous call and the code waiting for it: the call sets <see cref="ProcessFinished"/>
    /// when it completes, the waiter polls it (see <see cref="IAsyncProcessProgressMonitor.WaitForAsyncProcessToComplete"/>).
    /// </summary>
    public class CancelFlag
    {
        private volatile bool processFinished;

        /// <summary>
        /// True once the asynchronous process has completed (successfully or not).
        /// </summary>
        public bool ProcessFinished
        {
            get { return this.processFinished; }
            set { this.processFinished = value; }
        }
    }
}
