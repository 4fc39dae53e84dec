namespace Silhouette.Common.Util
{
    using System;
    using System.Diagnostics;

    using log4net;

    /// <summary>
    /// Times a block of code and writes the elapsed times to the given log; the total is logged on Dispose.
    /// </summary>
    public sealed class StopwatchWrapper : IDisposable
    {
        private readonly string name;
        private readonly ILog log;
        private readonly bool ignoreExceptions;
        private readonly Stopwatch stopwatch;
        private TimeSpan lastLap;
        private bool disposed;

        /// <param name="name">Names the timed block in each log line.</param>
        /// <param name="log">The log the times are written to.</param>
        /// <param name="ignoreExceptions">true when a failure to write a time must not reach the caller.</param>
        public StopwatchWrapper(string name, ILog log, bool ignoreExceptions = false)
        {
            this.name = name;
            this.log = log;
            this.ignoreExceptions = ignoreExceptions;
            this.stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Logs the time since the block started.
        /// </summary>
        public void LogElapsedTime(string step)
        {
            this.Write($"{this.name}: {step} after {this.stopwatch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Logs the time since the last lap (or the start).
        /// </summary>
        public void LogLapTime(string step)
        {
            var elapsed = this.stopwatch.Elapsed;
            var lap = elapsed - this.lastLap;
            this.lastLap = elapsed;
            this.Write($"{this.name}: {step} took {(long)lap.TotalMilliseconds} ms");
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.stopwatch.Stop();
            this.Write($"{this.name} took {this.stopwatch.ElapsedMilliseconds} ms");
        }

        private void Write(string message)
        {
            try
            {
                this.log?.Debug(message);
            }
            catch (Exception) when (this.ignoreExceptions)
            {
            }
        }
    }
}
