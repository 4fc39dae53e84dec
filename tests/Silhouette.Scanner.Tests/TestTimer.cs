using System;
using Galtetec.Scanner;

namespace Silhouette.Scanner.Tests
{
    /// <summary>A timer the test fires by hand.</summary>
    internal sealed class TestTimer : ITimer
    {
        public bool Running { get; private set; }

        /// <summary>
        /// Start and Stop only record the state; they never raise Elapsed.
        /// </summary>
        public void Start() => Running = true;

        public void Stop() => Running = false;

        public event TimerHandler Elapsed;

        /// <summary>
        /// Fire raises Elapsed on the calling thread, whether or not the timer is running.
        /// </summary>
        public void Fire() => Elapsed?.Invoke(this, EventArgs.Empty);
    }
}
