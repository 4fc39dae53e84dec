/*
 * Connects a cable-attached scanner to the central service. When the scanner monitor reports a
 * Star1CableScanner, it opens a SignalR connection whose state updates supply the selected
 * patient, the staff user and the mute setting. A trigger press starts a new CableSdrData for that
 * patient. Each SDR part that arrives as an event is acknowledged and applied to it, and a timer
 * asks again for missing parts when parts stop arriving. Once every part is in, the data is
 * converted to an SDR and uploaded in the background. The handlers share currentState, currentSdr
 * and the connection, so parts count only after a trigger, and a trigger counts only after a state
 * update with a patient.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Galtetec.Scanner;
using Silhouette.Common.EventAggregation;
using Silhouette.M2.Models;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class Star1CableController :
        IDisposable,
        IListener<TriggerPressedCableEvent>,
        IListener<SdrPartReceivedEvent>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CameraController));

        private readonly Uri silhouetteCentralUri;
        private readonly ISoundManager soundManager;
        private readonly ISilhouetteScannerMonitor scannerMonitor;
        private readonly IStar1CentralNetworkMonitor centralNetworkMonitor;
        private readonly IStar1CentralNetwork centralNetwork;
        private readonly ICableSdrConverter cableSdrConverter;
        private readonly IEventAggregator eventAggregator;
        private readonly ISignalRConnectionFactory signalRConnectionFactory;


        /// <summary>
        /// Restarted after each part that belongs to a current SDR. If it fires while an SDR is
        /// still being assembled, the missing parts are requested again.
        /// </summary>
        private readonly ITimer sdrReceivedTimer;

        /// <summary>
        /// Null until the first scanner insertion and after disposal. Each insertion replaces it.
        /// </summary>
        private ISignalRConnection signalRConnection;

        /// <summary>
        /// The SDR being assembled. A trigger press with a patient sets it; completion, device
        /// removal and a trigger with no patient clear it.
        /// </summary>
        private CableSdrData currentSdr;

        /// <summary>
        /// Taken from the latest state update and sent with every upload. It stays Guid.Empty until
        /// a state arrives.
        /// </summary>
        private Guid staffUserId;
        
        /// <summary>
        /// Latest state from the central connection. It is null until the first update and again
        /// after the scanner is unpaired, and while it is null triggers are ignored.
        /// </summary>
        private StarState currentState;

        public Star1CableController(
            Uri silhouetteCentralUri,
            ISoundManager soundManager,
            ISilhouetteScannerMonitor silhouetteScannerMonitor,
            IStar1CentralNetworkMonitor centralNetworkMonitor,
            IStar1CentralNetwork centralNetwork,
            ICableSdrConverter cableSdrConverter,
            IEventAggregator eventAggregator,
            ITimer sdrReceivedTimer,
            ISignalRConnectionFactory signalRConnectionFactory)
        {
            this.silhouetteCentralUri = silhouetteCentralUri;
            this.soundManager = soundManager ?? throw new ArgumentNullException(nameof(soundManager));
            this.scannerMonitor = silhouetteScannerMonitor ?? throw new ArgumentNullException(nameof(silhouetteScannerMonitor));
            this.centralNetworkMonitor = centralNetworkMonitor ?? throw new ArgumentNullException(nameof(centralNetworkMonitor));
            this.centralNetwork = centralNetwork ?? throw new ArgumentNullException(nameof(centralNetwork));
            this.cableSdrConverter = cableSdrConverter ?? throw new ArgumentNullException(nameof(cableSdrConverter));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.sdrReceivedTimer = sdrReceivedTimer ?? throw new ArgumentNullException(nameof(sdrReceivedTimer));
            this.signalRConnectionFactory = signalRConnectionFactory ?? throw new ArgumentNullException(nameof(signalRConnectionFactory));

            // The monitor starts disabled here and is disabled again on unpair; this class itself
            // never enables it.
            this.scannerMonitor.Enabled = false;
            this.scannerMonitor.DeviceRemoved += this.ScannerMonitorDeviceRemoved;
            this.scannerMonitor.DeviceInserted += this.ScannerMonitorDeviceInserted;

            this.sdrReceivedTimer.Elapsed += this.SdrReceivedTimerOnElapsed;

            // Registers this instance so that the two Handle methods receive trigger and SDR-part
            // events.
            this.eventAggregator.Subscribe(this);
        }

        private void CreateSignalRConnection(ISilhouetteScanner silhouetteScanner)
        {
            if (silhouetteScanner == null)
            {
                throw new ArgumentNullException(nameof(silhouetteScanner));
            }

            // The existing connection is torn down first, so each controller has at most one
            // connection with one set of handlers.
            if (this.signalRConnection != null)
            {
                this.DisconnectAndDisposeSignalRConnection();
            }

            // The session id is read from the network monitor when the connection is made, so each
            // insertion picks up the current session.
            this.signalRConnection = this.signalRConnectionFactory.Create(this.silhouetteCentralUri, this.centralNetworkMonitor.SessionId, silhouetteScanner);
            this.signalRConnection.StateUpdated += this.SignalRConnectionUpdateState;
            this.signalRConnection.CameraUnpaired += this.SignalRConnectionOnScannerUnpaired;
            this.signalRConnection.Closed += this.SignalRConnectionOnClosed;
            this.signalRConnection.CameraCommand += this.SignalRConnectionOnCameraCommand;
            // Handlers are attached before Connect, so an early state update or unpair reaches
            // this controller.
            this.signalRConnection.Connect();
        }

        /// <summary>
        /// Detaches every handler after Disconnect and before Dispose, so the old connection can no
        /// longer call back into this controller. Callers check signalRConnection for null first,
        /// because this method dereferences it.
        /// </summary>
        private void DisconnectAndDisposeSignalRConnection()
        {
            var stopWatch = Stopwatch.StartNew();
            this.signalRConnection.Disconnect();
            this.signalRConnection.StateUpdated -= this.SignalRConnectionUpdateState;
            this.signalRConnection.CameraUnpaired -= this.SignalRConnectionOnScannerUnpaired;
            this.signalRConnection.Closed -= this.SignalRConnectionOnClosed;
            this.signalRConnection.CameraCommand -= this.SignalRConnectionOnCameraCommand;
            this.signalRConnection.Dispose();
            this.signalRConnection = null;
            stopWatch.Stop();
            Log.Debug($"Disconnect and dispose of SignalR took {stopWatch.ElapsedMilliseconds} ms");
        }

        private void SignalRConnectionOnClosed()
        {
            Log.Debug("SignalR connection closed.");
        }

        /// <summary>
        /// Dropping the state makes triggers ignored until the next state update. The monitor is
        /// disabled, and the network monitor's connection timer is restarted.
        /// </summary>
        private void SignalRConnectionOnScannerUnpaired()
        {
            Log.Debug("Scanner Unpaired.");
            this.currentState = null;
            if (this.scannerMonitor != null)
            {
                this.scannerMonitor.Enabled = false;
            }
            this.centralNetworkMonitor.RestartConnectionTimer();
        }
        
        private void SignalRConnectionOnCameraCommand(CameraCommand cameraCommand, object data)
        {
            // Only the mute toggle is acted on, and its data must be a boxed bool or the cast
            // throws. Other commands are ignored.
            if (cameraCommand == CameraCommand.Toggle_Mute)
            {
                this.soundManager.Mute = (bool)data;
            }
        }

        /// <summary>
        /// A null state or an empty staff user id throws back to the connection that raised
        /// StateUpdated, and nothing is stored.
        /// </summary>
        private void SignalRConnectionUpdateState(StarState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }
            if (state.StaffUserId == Guid.Empty)
            {
                throw new ArgumentException("A Staff User Id is required with the Initial State.");
            }
            Log.Debug($"SignalR connection successful. Patient Id: '{state.Patient?.Id}'   Staff User Id: '{state.StaffUserId}'");
            this.currentState = state;
            this.staffUserId = state.StaffUserId;
            this.soundManager.Mute = state.Muted;
            // Publishes whether a patient is now selected, so the camera status follows each state
            // update.
            UpdateCameraState();
        }

        private void ScannerMonitorDeviceInserted(SilhouetteScannerMonitor sender, ISilhouetteScanner scanner)
        {
            // Devices of any other type are ignored by this controller.
            if (!IsStar1CableScanner(scanner))
            {
                return;
            }

            Log.Debug($"Device inserted.  Serial Number: '{scanner.SerialNumber}'  Model: '{scanner.Model}'");
            this.CreateSignalRConnection(scanner);
            // The status published here comes from any state kept from an earlier connection,
            // because currentState is not reset on insertion.
            UpdateCameraState();
        }

        private void ScannerMonitorDeviceRemoved(SilhouetteScannerMonitor sender, ISilhouetteScanner scanner)
        {
            if (!IsStar1CableScanner(scanner))
            {
                return;
            }

            Log.Debug($"Device removed.  Serial Number: '{scanner.SerialNumber}'  Model: '{scanner.Model}'");
            // Removal only disconnects. The connection object stays in signalRConnection until the
            // next insertion or Dispose disposes it, and any partly received SDR is dropped.
            this.signalRConnection?.Disconnect();
            this.currentSdr = null;
        }

        private static bool IsStar1CableScanner(ISilhouetteScanner scanner)
        {
            return scanner is Star1CableScanner;
        }
        
        private void UpdateCameraState()
        {
            // hasPatient is false both when there is no state and when the state has no patient.
            var hasPatient = this.currentState?.Patient != null;
            this.eventAggregator.Publish(new SendCameraStatusEvent(hasPatient));
        }

        public void Handle(TriggerPressedCableEvent receivedEvent)
        {
            // With no state or no patient this is null, so the trigger is ignored and any partial
            // SDR is dropped.
            var currentPatientId = this.currentState?.Patient?.Id;
            if (currentPatientId == null)
            {
                Log.Warn("Ignoring trigger press event as no patient is selected");
                this.currentSdr = null;
                return;
            }
            
            // A new trigger replaces any SDR still being assembled, and that SDR's parts are lost.
            this.currentSdr = new CableSdrData(currentPatientId.Value);
            this.soundManager.PlayButtonPressedSound();
        }

        public void Dispose()
        {
            // The timer is stopped and unhooked first, so no elapsed callback runs while the
            // connection and monitor are being disposed.
            this.sdrReceivedTimer.Stop();
            this.sdrReceivedTimer.Elapsed -= this.SdrReceivedTimerOnElapsed;

            if (this.signalRConnection != null)
            {
                this.DisconnectAndDisposeSignalRConnection();
            }

            if (this.scannerMonitor != null)
            {
                this.scannerMonitor.DeviceRemoved -= this.ScannerMonitorDeviceRemoved;
                this.scannerMonitor.DeviceInserted -= this.ScannerMonitorDeviceInserted;
                // The controller disposes the monitor it was given, so it owns the monitor's
                // lifetime.
                this.scannerMonitor.Dispose();
            }
        }

        public void Handle(SdrPartReceivedEvent receivedEvent)
        {
            if (receivedEvent == null)
            {
                throw new ArgumentNullException(nameof(receivedEvent));
            }

            // Stopped on entry and restarted only after a part for a current SDR is acknowledged.
            // Parts that arrive with no SDR therefore leave the timer stopped.
            this.sdrReceivedTimer.Stop();

            var part = receivedEvent.Part;

            if (this.currentSdr == null)
            {
                Log.ErrorFormat("Ignoring SDR Part {0} of {1} as there is no current SDR", part.Number, part.Count);
                return;
            }

            // The shutter sound plays once per SDR, on the part numbered 1.
            if (part.Number == 1)
            {
                this.soundManager.PlayShutterSound();
            }

            // Every part for a current SDR is acknowledged and restarts the timer, whether it is
            // valid or not. Invalid parts are then skipped and not applied.
            this.eventAggregator.Publish(new SendPacketReceivedEvent(part));
            this.sdrReceivedTimer.Start();

            if (!part.Valid)
            {
                return;
            }

            this.currentSdr.Apply(part);

            if (this.currentSdr.IsComplete())
            {
                // Stopping the timer and clearing currentSdr before conversion means later parts
                // are ignored and the next trigger starts fresh.
                this.sdrReceivedTimer.Stop();
                var sdrData = this.currentSdr;
                this.currentSdr = null;
                var sdr = this.GetSdr(sdrData);
                // The upload is not awaited. UploadSdr catches and logs its own failures, so none
                // escape into an unobserved task.
                _ = this.UploadSdr(sdrData.PatientId, sdr);
            }
        }

        /// <summary>
        /// A null sdr means conversion failed and GetSdr already logged it, so nothing is sent. A
        /// false result and an exception are only logged, with no retry.
        /// </summary>
        private async Task UploadSdr(Guid patientId, SDR sdr)
        {
            if (sdr == null)
            {
                return;
            }
            try
            {
                if (!await this.centralNetwork.UploadSdr(sdr, patientId, this.staffUserId))
                {
                    Log.Error($"Unable to upload the SDR for patient {patientId}");
                }
            }
            catch (Exception e)
            {
                Log.Error("Error uploading SDR", e);
            }
        }

        /// <summary>
        /// Returns null instead of throwing, so a conversion error does not propagate out of the
        /// part handler.
        /// </summary>
        private SDR GetSdr(CableSdrData sdrData)
        {
            try
            {
                return this.cableSdrConverter.Convert(sdrData);
            }
            catch (Exception e)
            {
                Log.Error("Error parsing SDR", e);
                return null;
            }
        }

        private void SdrReceivedTimerOnElapsed(object sender, EventArgs e)
        {
            Log.Debug("SdrReceivedTimerOnElapsed");
            // Reading currentSdr once into a local keeps the loop on one SDR even if the field is
            // replaced meanwhile.
            var sdrData = this.currentSdr;
            if (sdrData == null)
            {
                return;
            }

            foreach (var sdrDataMissingPart in sdrData.GetMissingParts())
            {
                Log.InfoFormat("SdrReceivedTimerOnElapsed requesting part {0}", sdrDataMissingPart);
                // Each missing part is announced as one not-valid packet event. If no parts are
                // missing, nothing is published.
                this.eventAggregator.Publish(new SendPacketReceivedEvent((uint)sdrDataMissingPart, false));
            }
        }
    }
}
