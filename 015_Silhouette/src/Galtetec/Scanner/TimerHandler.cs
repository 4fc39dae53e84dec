using System;

namespace Galtetec.Scanner
{
    /// <summary>
    /// Same signature as EventHandler; ITimer.Elapsed uses it.
    /// </summary>
    public delegate void TimerHandler(object sender, EventArgs e);
}
