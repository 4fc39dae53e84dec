/*
 * Polls the central server until a ping returns a session id, then stores that id and enables the
 * scanner monitor. The timer starts in the constructor, and each tick pings unless a ping is
 * already in flight or the scanner monitor is already enabled. After a success the timer stays
 * stopped until RestartConnectionTimer clears the session and starts it again.
 */
using System;
using System.Net;
using System.Net.Http;
using log4net;
using Silhouette.Common;
using Silhouette.M2.Models;

namespace Galtetec.Scanner
{
    public class Star1CentralNetworkMonitor : IStar1CentralNetworkMonitor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Star1CentralNetworkMonitor));
        private readonly ITimer connectionTimer;
        private readonly ISilhouetteScannerMonitor scannerMonitor;
        private readonly IStar1CentralNetwork star1CentralNetwork;
        private bool isPinging;

        public Star1CentralNetworkMonitor(IStar1CentralNetwork star1CentralNetwork, ITimer connectionTimer,
            ISilhouetteScannerMonitor scannerMonitor)
        {
            this.star1CentralNetwork = star1CentralNetwork ?? throw new ArgumentNullException(nameof(star1CentralNetwork));
            this.connectionTimer = connectionTimer ?? throw new ArgumentNullException(nameof(connectionTimer));
            this.scannerMonitor = scannerMonitor ?? throw new ArgumentNullException(nameof(scannerMonitor));

            this.connectionTimer.Elapsed += ConnectionTimerOnElapsed;
            this.connectionTimer.Start();
        }

        /// <summary>
        /// The value is empty before the first successful ping but null after
        /// RestartConnectionTimer, so callers can see either value when there is no session.
        /// </summary>
        public string SessionId { get; private set; } = string.Empty;

        public void RestartConnectionTimer()
        {
            SessionId = null;
            // Clears the in-flight guard even if a ping is still being awaited. Ticks keep doing
            // nothing while the scanner monitor stays enabled.
            isPinging = false;
            connectionTimer.Start();
        }

        private async void ConnectionTimerOnElapsed(object sender, EventArgs e)
        {
            if (isPinging || scannerMonitor.Enabled)
            {
                return;
            }

            // The guard is needed because the handler is async void, so a later tick can arrive
            // while this one is awaiting the ping.
            isPinging = true;

            try
            {
                await PingSilhouetteCentral();
            }
            catch (Exception exception)
            {
                // Network and read failures are logged here and never escape the handler. The
                // guard is cleared in finally so the next tick can ping again.
                Log.ErrorFormat("Error pinging SilhouetteCentral: '{0}'", exception.Message);
            }
            finally
            {
                isPinging = false;
            }
        }

        private async System.Threading.Tasks.Task PingSilhouetteCentral()
        {
            var message = await star1CentralNetwork.Ping();
            Log.Debug($"Ping response code {message?.StatusCode}");

            // A null response, or any status other than 200, changes nothing, and the running
            // timer retries on its next tick.
            if (message?.StatusCode == HttpStatusCode.OK)
            {
                // The timer is stopped before the body is read. It restarts when no session
                // id comes back or the read fails.
                connectionTimer.Stop();

                CameraSettingsModel settings;
                try
                {
                    settings = await message.Content.ReadAsAsync<CameraSettingsModel>();
                }
                catch
                {
                    connectionTimer.Start();
                    throw;
                }

                if (string.IsNullOrWhiteSpace(settings?.BrowserConnectionId))
                {
                    Log.Error("No browser connection Id returned from ping.");

                    connectionTimer.Start();
                    return;
                }

                SessionId = settings.BrowserConnectionId;

                Log.Debug("SilhouetteCentral is considered reachable.  Starting the Silhouette scanner monitor");
                scannerMonitor.Enabled = true;
            }
        }
    }
}
