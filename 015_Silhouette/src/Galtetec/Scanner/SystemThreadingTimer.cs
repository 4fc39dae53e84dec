/*
 * Adapts System.Threading.Timer to ITimer. The timer is created idle, Start restarts the countdown
 * from dueTime, and Elapsed is raised on a thread-pool thread. The default period of -1 makes the
 * timer fire once per Start.
 */
using System;
using System.Threading;

namespace Galtetec.Scanner
{
    public class SystemThreadingTimer : ITimer, IDisposable
    {
        private readonly int dueTime;
        private readonly Timer timer;
        private readonly int period;

        public SystemThreadingTimer(int dueTime, int period = -1)
        {
            this.dueTime = dueTime;
            this.period = period;
            timer = new Timer(TimerCallback);
        }

        public void Start()
        {
            Stop();
            timer.Change(dueTime, period);
        }

        public void Stop()
        {
            timer.Change(-1, -1);
        }

        public event TimerHandler Elapsed;

        private void TimerCallback(object state)
        {
            Elapsed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
