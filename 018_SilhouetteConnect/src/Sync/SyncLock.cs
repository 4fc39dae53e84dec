/*
 * Allows one holder at a time. TakeSyncLock waits up to the timeout, throws TimeoutException if
 * the lock stays taken, and returns a disposable that releases it.
 */
using System;
using System.Threading;
using Silhouette.Common.Util;

namespace Silhouette.Connect.Sync
{
    public sealed class SyncLock : ISyncLock, IDisposable
    {
        /// <summary>
        /// A Semaphore has no thread affinity, so the returned disposable may release it from a
        /// different thread than the one that took it.
        /// </summary>
        private readonly Semaphore semaphore = new Semaphore(1, 1);
        private readonly TimeSpan timeout;

        public SyncLock(TimeSpan timeout)
        {
            this.timeout = timeout;
        }

        public IDisposable TakeSyncLock()
        {
            if (!semaphore.WaitOne(timeout))
            {
                throw new TimeoutException("Timed out waiting for sync lock.");
            }
            return new DisposableAction(() => semaphore.Release());
        }

        public void Dispose()
        {
            semaphore.Dispose();
        }
    }
}
