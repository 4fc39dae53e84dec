using System;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class PowerNotificationArgs : EventArgs
    {
        public PowerNotificationArgs(PowerBroadcastType mode, bool isMonitorOn)
        {
            Mode = mode;
            IsMonitorOn = isMonitorOn;
        }

        public PowerBroadcastType Mode { get; }

        /// <summary>
        /// SystemPowerNotifications always passes true.
        /// </summary>
        public bool IsMonitorOn { get; }
    }
}
