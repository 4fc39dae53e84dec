/*
 * Turns Windows power and session events into WindowsSessionChangedEvent messages on the
 * aggregator. The event carries false on suspend, standby or session lock, and true on resume or
 * unlock. It listens to SystemEvents.PowerModeChanged and SessionSwitch, and also to
 * SystemPowerNotifications when attaching to it succeeds. Handlers are attached in the constructor
 * and detached in Dispose.
 */
using System;
using log4net;
using Microsoft.Win32;
using Silhouette.Common.EventAggregation;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class WindowsSessionEvents : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WindowsSessionEvents));
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Records whether attaching to SystemPowerNotifications succeeded, so Dispose detaches
        /// only a handler that was attached.
        /// </summary>
        private bool powerModeChangedAttached;

        public WindowsSessionEvents(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            Log.Debug("Attaching PowerMode and SessionSwitch event handlers");
            SystemEvents.PowerModeChanged += this.SystemEventsOnPowerModeChanged;
            SystemEvents.SessionSwitch += this.SystemEventsOnSessionSwitch;

            try
            {
                SystemPowerNotifications.PowerModeChanged += this.PowerModeChanged;
                this.powerModeChangedAttached = true;
            }
            catch (Exception e)
            {
                // The failure is logged and tolerated. The SystemEvents handlers attached above
                // stay in place.
                Log.WarnFormat("Failed to attach the power mode change handler: {0}", e.Message);
                this.powerModeChangedAttached = false;
            }
        }

        public void Dispose()
        {
            Log.Debug("Detaching PowerMode and SessionSwitch event handlers");
            // SystemEvents events are static, so they keep this instance reachable until detached;
            // Dispose must be called to release it.
            SystemEvents.PowerModeChanged -= this.SystemEventsOnPowerModeChanged;
            SystemEvents.SessionSwitch -= this.SystemEventsOnSessionSwitch;
            if (this.powerModeChangedAttached)
            {
                SystemPowerNotifications.PowerModeChanged -= this.PowerModeChanged;
            }
        }

        private void PowerModeChanged(object sender, PowerNotificationArgs e)
        {
            Log.DebugFormat("PowerModeChanged: {0}. IsMonitorOn: {1}", e.Mode, e.IsMonitorOn);
            switch (e.Mode)
            {
                // Suspend and standby count as inactive.
                case PowerBroadcastType.PBT_APMSUSPEND:
                case PowerBroadcastType.PBT_APMSTANDBY:
                    this.RaiseSessionChangedEvent(false);
                    break;
                // All four resume kinds count as active.
                case PowerBroadcastType.PBT_APMRESUMECRITICAL:
                case PowerBroadcastType.PBT_APMRESUMESUSPEND:
                case PowerBroadcastType.PBT_APMRESUMESTANDBY:
                case PowerBroadcastType.PBT_APMRESUMEAUTOMATIC:
                    this.RaiseSessionChangedEvent(true);
                    break;
                // Any other broadcast type is ignored.
                default:
                    break;
            }
        }

        private void SystemEventsOnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Log.DebugFormat("SystemEventsOnSessionSwitch: {0}", e.Reason);
            // Only lock and unlock matter; logon, logoff, remote connections and other reasons are
            // ignored.
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    this.RaiseSessionChangedEvent(false);
                    break;
                case SessionSwitchReason.SessionUnlock:
                    this.RaiseSessionChangedEvent(true);
                    break;
            }
        }

        private void RaiseSessionChangedEvent(bool active)
        {
            // A new event is published for every change, with no comparison against the previous
            // state.
            this.eventAggregator.Publish(new WindowsSessionChangedEvent(active));
        }

        private void SystemEventsOnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Log.DebugFormat("SystemEventsOnPowerModeChanged: {0}", e.Mode);
            // Only Resume and Suspend are mapped; StatusChange is ignored.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    this.RaiseSessionChangedEvent(true);
                    break;
                case PowerModes.Suspend:
                    this.RaiseSessionChangedEvent(false);
                    break;
            }
        }
    }
}
