/*
 * Raises Elapsed every five seconds on a thread-pool timer, with the first tick five seconds after
 * Start.
 */
using System;
using System.Threading;

namespace Silhouette.M2.Api.Services
{
    public sealed class BrowserSessionCleanupTimer : ITimer, IDisposable
    {
        private readonly TimeSpan interval = TimeSpan.FromSeconds(5);

        private Timer timer;

        public event EventHandler Elapsed;

        public void Start()
        {
            // Disposes any earlier timer first, so calling Start twice leaves only one timer
            // firing.
            Stop();

            timer = new Timer(_ => Elapsed?.Invoke(this, EventArgs.Empty), null, interval, interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
