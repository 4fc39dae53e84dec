/*
 * Links a plugged-in uEye-type scanner to a remote workflow. Insert and remove events from the
 * scanner monitor choose the current scanner, and a SignalR connection is opened for it. State
 * pushed over that connection sets the staff user, the patient and the mute flag. At construction
 * the workflow is given callbacks to activate and deactivate the camera, to capture and upload an
 * SDR, and to read the patient; it is then driven by trigger events raised here. currentScanner,
 * signalRConnection, patient and staffUserId are shared state that insertion, unpairing and
 * removal replace or clear.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Galtetec.Scanner;
using Silhouette.M2.Models;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.Star1Cable;

namespace Galtetec.Scanner
{
    public sealed class CameraController : IDisposable
    {
        private readonly Uri silhouetteCentralUri;
        private readonly ISilhouetteStarWorkflow silhouetteStarWorkflow;
        private readonly IStar1CentralNetworkMonitor centralNetworkMonitor;
        private readonly ISoundManager soundManager;
        private ISilhouetteScanner currentScanner;
        private ISignalRConnection signalRConnection;
        private ISilhouetteScannerMonitor scannerMonitor;
        private readonly IStar1CentralNetwork star1CentralNetwork;
        private PatientDto patient;
        private Guid staffUserId;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CameraController));

        /// <summary>
        /// Every argument must be non-null or ArgumentNullException is thrown; the timer is not
        /// kept here and is only handed on to the workflow.
        /// </summary>
        public CameraController(Uri silhouetteCentralUri
            , ISoundManager soundManager
            , ISilhouetteScannerMonitor silhouetteScannerMonitor
            , IStar1CentralNetwork star1CentralNetwork
            , IStar1CentralNetworkMonitor centralNetworkMonitor
            , ISilhouetteStarWorkflow silhouetteStarWorkflow
            , ITimer captureTimeoutTimer)
        {
            this.silhouetteCentralUri = silhouetteCentralUri ?? throw new ArgumentNullException(nameof(silhouetteCentralUri));
            this.soundManager = soundManager ?? throw new ArgumentNullException(nameof(soundManager));
            this.silhouetteStarWorkflow = silhouetteStarWorkflow ?? throw new ArgumentNullException(nameof(silhouetteStarWorkflow));
            this.centralNetworkMonitor = centralNetworkMonitor ?? throw new ArgumentNullException(nameof(centralNetworkMonitor));
            this.scannerMonitor = silhouetteScannerMonitor ?? throw new ArgumentNullException(nameof(silhouetteScannerMonitor));
            this.star1CentralNetwork = star1CentralNetwork ?? throw new ArgumentNullException(nameof(star1CentralNetwork));
            if (captureTimeoutTimer == null) throw new ArgumentNullException(nameof(captureTimeoutTimer));

            // The patient lambda reads the field each time it is called, so the workflow sees
            // later changes made by PatientSelected and by unpairing.
            silhouetteStarWorkflow.Initialize(DeactivateCamera
                , ActivateCamera
                , CaptureAndUploadSdr
                , () => patient
                , captureTimeoutTimer);

            // The monitor is left disabled and nothing in this class enables it, so insert and
            // remove events arrive only after other code sets Enabled to true.
            scannerMonitor.Enabled = false;

            scannerMonitor.DeviceRemoved += ScannerMonitorDeviceRemoved;
            scannerMonitor.DeviceInserted += ScannerMonitorDeviceInserted;
        }

        /// <summary>
        /// Any existing connection is disconnected, unsubscribed and disposed first, so at most one
        /// connection and one set of handlers exist at a time.
        /// </summary>
        private void CreateSignalRConnection(ISilhouetteScanner silhouetteScanner)
        {
            if (silhouetteScanner == null) throw new ArgumentNullException(nameof(silhouetteScanner));

            if (signalRConnection != null)
            {
                DisconnectAndDisposeSignalRConnection();
            }

            signalRConnection = new SignalRConnection(silhouetteCentralUri, centralNetworkMonitor.SessionId, silhouetteScanner); 

            signalRConnection.StateUpdated += SignalRConnectionUpdateState;
            signalRConnection.CameraUnpaired += SignalRConnectionOnScannerUnpaired;
            signalRConnection.Closed += SignalRConnectionOnClosed;
            signalRConnection.CameraCommand += SignalRConnectionOnCameraCommand;
            // The handlers are attached before Connect so that events raised as soon as the
            // connection opens reach this class.
            signalRConnection.Connect();
        }

        
        /// <summary>
        /// Only Toggle_Mute acts, and its data must be a bool or the cast throws. Commands from
        /// zero up to just below Toggle_Mute are accepted and ignored; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void SignalRConnectionOnCameraCommand(CameraCommand cameraCommand, object data)
        {
            switch (cameraCommand)
            {
                case CameraCommand.Toggle_Mute:
                    soundManager.Mute = (bool)data;
                    break;
                default:
                    if (cameraCommand >= 0 && cameraCommand < CameraCommand.Toggle_Mute)
                    {
                        break;
                    }
                    throw new ArgumentOutOfRangeException(nameof(cameraCommand), cameraCommand, null);
            }
        }

        private void SignalRConnectionOnClosed()
        {
            Log.Debug("SignalR connection closed.");
        }

        /// <summary>
        /// Unpairing releases the scanner, clears the staff id and patient, and disables the
        /// monitor, which disposes its sub-monitors. It then restarts the network connection timer
        /// and reports the device as unplugged to the workflow.
        /// </summary>
        private void SignalRConnectionOnScannerUnpaired()
        {
            Log.Debug("Scanner Unpaired.");
            ForgetCurrentScanner();
            staffUserId = Guid.Empty;
            patient = null;

            if (scannerMonitor != null)
            {
                scannerMonitor.Enabled = false;
            }
            centralNetworkMonitor.RestartConnectionTimer();
            silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarUnplugged);
        }

        /// <summary>
        /// A state without a staff user id throws before any field changes. Otherwise the staff id
        /// is stored, then the patient is applied (a null patient deactivates the workflow), then
        /// the mute flag.
        /// </summary>
        private void SignalRConnectionUpdateState(StarState state)
        {
            if (state == null) throw new ArgumentNullException(nameof(state));
            if (state.StaffUserId == Guid.Empty) throw new ArgumentException("A Staff User Id is required with the Initial State.");
            Log.Debug($"SignalR connection successful. Patient Id: '{state.Patient?.Id}'   Staff User Id: '{state.StaffUserId}'");
            staffUserId = state.StaffUserId;
            PatientSelected(state.Patient);
            soundManager.Mute = state.Muted;
        }

        /// <summary>
        /// Scanners that fail IsStar1Scanner are ignored. The previous scanner is unsubscribed and
        /// disposed before the new one is stored and subscribed; a new connection is then made for
        /// it and the workflow is told it was plugged in.
        /// </summary>
        private void ScannerMonitorDeviceInserted(SilhouetteScannerMonitor sender, ISilhouetteScanner silhouetteScanner)
        {
            if (!IsStar1Scanner(silhouetteScanner))
            {
                return;
            }
            Log.Debug($"Device inserted.  Serial Number: '{silhouetteScanner.SerialNumber}'  Model: '{silhouetteScanner.Model}'");
            ForgetCurrentScanner();
            currentScanner = silhouetteScanner;
            currentScanner.TriggerPressed += TriggerPressed;
            currentScanner.ImageCaptured += ImageCaptured;
            CreateSignalRConnection(currentScanner);
            silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarPluggedIn);
        }

        private void ImageCaptured(object sender, EventArgs e)
        {
            soundManager.PlayShutterSound();
        }


        /// <summary>
        /// The removed instance is not compared with currentScanner; whichever scanner is current
        /// is released. The connection is only disconnected here and stays subscribed until the
        /// next CreateSignalRConnection or Dispose disposes it.
        /// </summary>
        private void ScannerMonitorDeviceRemoved(SilhouetteScannerMonitor sender, ISilhouetteScanner silhouetteScanner)
        {
            if (!IsStar1Scanner(silhouetteScanner))
            {
                return;
            }
            Log.Debug($"Device removed.  Serial Number: '{silhouetteScanner.SerialNumber}'  Model: '{silhouetteScanner.Model}'");
            ForgetCurrentScanner();

            signalRConnection?.Disconnect();
            silhouetteStarWorkflow?.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarUnplugged);

        }

        /// <summary>
        /// Both uEye scanner classes count as Star1 scanners.
        /// </summary>
        private static bool IsStar1Scanner(ISilhouetteScanner scanner)
        {
            return scanner is uEyeScanner || scanner is uEyeScanner5MP;
        }

        /// <summary>
        /// Steps run in order: press sound, patient check, capture, null-SDR check, then upload.
        /// Any failure plays the error sound, fires CaptureFailed and returns false. Success fires
        /// CaptureFinished and returns true.
        /// </summary>
        private async Task<bool> CaptureAndUploadSdr()
        {
            soundManager.PlayButtonPressedSound();

            if (patient == null)
            {
                soundManager.PlayErrorSound();
                silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.CaptureFailed);
                return false;
            }

            // The id is read once, so the upload keeps the patient who was current at the start
            // even if a state update replaces the field during the await.
            var patientId = patient.Id;

            SDR sdr;
            try
            {
                // A null currentScanner throws here, and the catch treats that as a failed
                // capture.
                sdr = currentScanner.CaptureSDR();
            }
            catch (Exception e)
            {
                Log.Error($"Unable to capture the SDR", e);
                soundManager.PlayErrorSound();
                silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.CaptureFailed);
                return false;
            }
            if (sdr == null)
            {
                Log.Error("The scanner (" + currentScanner.SerialNumber + ") failed to create an SDR");
                soundManager.PlayErrorSound();
                silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.CaptureFailed);
                return false;
            }

            try
            {
                var success = await star1CentralNetwork.UploadSdr(sdr, patientId, staffUserId);
                // A false result from the upload is handled as a capture failure.
                if (success)
                {
                    Log.Info($"SDR successfully uploaded for patient {patientId}");
                }
                else
                {
                    Log.Error($"Unable to upload the SDR for patient {patientId}");
                    soundManager.PlayErrorSound();
                    silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.CaptureFailed);
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Unable to upload the SDR to SilhouetteCentral", e);
                soundManager.PlayErrorSound();
                silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.CaptureFailed);
                return false;
            }

            silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.CaptureFinished);

            return true;
        }


        private void TriggerPressed(object sender, EventArgs e)
        {
            silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.TriggerPressed);
        }

        /// <summary>
        /// A null patient deactivates the workflow, while a non-null patient is only stored until a
        /// capture reads it.
        /// </summary>
        private void PatientSelected(PatientDto patientDto)
        {
            patient = patientDto;
            if (patientDto == null)
            {
                silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.DeactivateSilhouetteStar);
            }
        }

        private void ActivateCamera()
        {
            if (currentScanner != null)
            {
                currentScanner.Enabled = true;
            }
        }

        /// <summary>
        /// Deactivation disables the scanner and then reopens it with no parent and no frame
        /// callback. If either step throws, the failure is logged and reported to the workflow as
        /// the scanner being unplugged.
        /// </summary>
        private void DeactivateCamera()
        {
            if (currentScanner != null)
            {
                try
                {
                    currentScanner.Enabled = false;
                    currentScanner.Open(null, null);
                }
                catch (Exception e)
                {
                    Log.Error("Error when attempting to open the scanner.", e);
                    silhouetteStarWorkflow.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarUnplugged);
                }
            }
        }

        /// <summary>
        /// Teardown order: scanner, connection, workflow, then the monitor after its handlers are
        /// detached. The monitor field is nulled, so a second call skips it.
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Disposing");
            ForgetCurrentScanner();
            if (signalRConnection != null)
            {
                DisconnectAndDisposeSignalRConnection();
            }

            silhouetteStarWorkflow?.Dispose();

            if (scannerMonitor != null)
            {
                scannerMonitor.DeviceRemoved -= ScannerMonitorDeviceRemoved;
                scannerMonitor.DeviceInserted -= ScannerMonitorDeviceInserted;

                scannerMonitor.Dispose();
                scannerMonitor = null;
            }

            Log.Debug("Disposing Complete");
        }

        /// <summary>
        /// Disconnect runs before the handlers are removed, so events raised while closing, such as
        /// Closed, still reach this class. The elapsed time is logged in milliseconds.
        /// </summary>
        private void DisconnectAndDisposeSignalRConnection()
        {
            var stopwatch = Stopwatch.StartNew();

            signalRConnection.Disconnect();

            signalRConnection.StateUpdated -= SignalRConnectionUpdateState;
            signalRConnection.CameraUnpaired -= SignalRConnectionOnScannerUnpaired;
            signalRConnection.Closed -= SignalRConnectionOnClosed;
            signalRConnection.CameraCommand -= SignalRConnectionOnCameraCommand;

            signalRConnection.Dispose();
            signalRConnection = null;

            stopwatch.Stop();
            Log.Debug($"Disconnect and dispose of SignalR took {stopwatch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Handlers are removed before disposal so the released scanner raises nothing here. A
        /// NullReferenceException or ObjectDisposedException is swallowed, and in that case the
        /// null assignment is skipped and the field keeps the old instance.
        /// </summary>
        private void ForgetCurrentScanner()
        {
            try
            {
                if (currentScanner != null)
                {
                    currentScanner.TriggerPressed -= TriggerPressed;
                    currentScanner.ImageCaptured -= ImageCaptured;
                    currentScanner?.Dispose();
                    currentScanner = null;
                }
            }
            catch (Exception e) when (e is NullReferenceException || e is ObjectDisposedException)
            {
                // ignored
            }
        }

    }
}
