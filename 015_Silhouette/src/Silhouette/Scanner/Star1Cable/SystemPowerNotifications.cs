using System;
using System.Windows.Forms;

namespace Silhouette.Scanner.Star1Cable
{
    /// <summary>
    /// Raises PowerModeChanged for each WM_POWERBROADCAST that a hidden window receives. The
    /// window is created with the first handler and destroyed with the last.
    /// </summary>
    public static class SystemPowerNotifications
    {
        private const int WM_POWERBROADCAST = 0x0218;

        private static readonly object Sync = new object();
        private static EventHandler<PowerNotificationArgs> powerModeChanged;
        /// <summary>
        /// Under Sync, the window exists exactly while at least one handler is subscribed.
        /// </summary>
        private static PowerMessageWindow window;

        public static event EventHandler<PowerNotificationArgs> PowerModeChanged
        {
            add
            {
                lock (Sync)
                {
                    // The window is created on the thread that subscribes first. That thread must
                    // pump messages, or WndProc never runs.
                    if (window == null)
                    {
                        window = new PowerMessageWindow();
                    }
                    powerModeChanged += value;
                }
            }
            remove
            {
                lock (Sync)
                {
                    powerModeChanged -= value;
                    // The null check on window covers removing a handler when none was ever added.
                    if (powerModeChanged == null && window != null)
                    {
                        window.DestroyHandle();
                        window = null;
                    }
                }
            }
        }

        private sealed class PowerMessageWindow : NativeWindow
        {
            public PowerMessageWindow()
            {
                // Default CreateParams give the window no visible style, so it is never shown.
                CreateHandle(new CreateParams());
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_POWERBROADCAST)
                {
                    var args = new PowerNotificationArgs((PowerBroadcastType)m.WParam.ToInt32(), true);
                    // The field is read once, so a concurrent remove can't leave it null between
                    // the check and the call.
                    powerModeChanged?.Invoke(null, args);
                }
                // Every message still goes to the default handling after the event is raised.
                base.WndProc(ref m);
            }
        }
    }
}
