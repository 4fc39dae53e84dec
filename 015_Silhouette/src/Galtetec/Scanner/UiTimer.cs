/*
 * Windows Forms timer whose underlying tick runs from construction onward. Start and Stop only set
 * the overridden Enabled flag, which decides whether OnTick forwards a tick, so the first
 * forwarded tick after Start can come in under one interval.
 */
using System;
using System.Windows.Forms;

namespace Galtetec.Scanner
{
    public class UiTimer : Timer, ITimer
    {
        public UiTimer(int interval) : base()
        {
            Interval = interval;
            base.Enabled = true;
        }

        public override bool Enabled { get; set; }

        public event TimerHandler Elapsed
        {
            add => Tick += value.Invoke;
            remove => Tick -= value.Invoke;
        }

        protected override void OnTick(EventArgs e)
        {
            if (Enabled)
            {
                base.OnTick(e);
            }
        }

        void ITimer.Start()
        {
            Start();
        }

        void ITimer.Stop()
        {
            Stop();
        }
    }
}
