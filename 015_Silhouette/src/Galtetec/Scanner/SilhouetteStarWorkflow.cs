using System;
using Stateless;
using log4net;
using Silhouette.M2.Models;
using System.Threading.Tasks;

namespace Galtetec.Scanner
{
    /// <summary>
    ///     Class containing the state machine for the Silhouette Star workflow - eg:
    ///     manages the transitions between the Disconnected, Connected,
    ///     Activated and Capture states.
    /// </summary>
    public class SilhouetteStarWorkflow : ISilhouetteStarWorkflow
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SilhouetteStarWorkflow));

        private readonly StateMachine<SilhouetteStarState, SilhouetteStarTrigger> stateMachine;
        private ITimer captureTimeoutTimer;

        /// <summary>
        ///     Creates an instance of the SilhouetteStarWorkflow class
        /// </summary>
        public SilhouetteStarWorkflow()
        {
            stateMachine = new StateMachine<SilhouetteStarState, SilhouetteStarTrigger>(SilhouetteStarState.Disconnected);
        }

        private Action DeactivateCamera { get; set; }

        private Action ActivateCamera { get; set; }

        private Func<Task<bool>> CaptureSdr { get; set; }

        private Func<PatientDto> CurrentPatient { get; set; }

        /// <summary>
        ///     Gets the current state - this is the public interface for getting the current
        ///     state of the Silhouette Star.
        /// </summary>
        public SilhouetteStarState State { get { return stateMachine.State; } }

        /// <summary>
        ///     Initializes the state machine
        /// </summary>
        /// <param name="deactivateCamera">The function to call when moving into the Connected state</param>
        /// <param name="activateCamera">The function to call when moving into the Activated state</param>
        /// <param name="captureSdr">The action to perform when moving into the Capture state</param>
        /// <param name="currentPatient">A callback that, given the workflow is in the connected state to transition to the activated state</param>
        /// <param name="captureTimeout">A timer used to transition the camera back to the connected state if the capture plate is not interacted with</param>
        public void Initialize(
            Action deactivateCamera,
            Action activateCamera,
            Func<Task<bool>> captureSdr,
            Func<PatientDto> currentPatient,
            ITimer captureTimeout)
        {
            // Every callback and the timer are required, because the state machine's entry and
            // exit actions call them unconditionally.
            DeactivateCamera = deactivateCamera ?? throw new ArgumentNullException(nameof(deactivateCamera));
            ActivateCamera = activateCamera ?? throw new ArgumentNullException(nameof(activateCamera));
            CaptureSdr = captureSdr ?? throw new ArgumentNullException(nameof(captureSdr));
            CurrentPatient = currentPatient ?? throw new ArgumentNullException(nameof(currentPatient));
            captureTimeoutTimer = captureTimeout ?? throw new ArgumentNullException(paramName: nameof(captureTimeout));

            // The timer handler is attached after configuration, so a timeout can only fire into a
            // state machine that is fully set up.
            ConfigureStateMachine();
            captureTimeoutTimer.Elapsed += CaptureTimeoutTimerTimeout;
        }

        /// <summary>
        /// Stops and detaches the timeout, so a late tick cannot fire a trigger after disposal.
        /// Calling this twice is harmless.
        /// </summary>
        public void Dispose()
        {
            if (captureTimeoutTimer != null)
            {
                captureTimeoutTimer.Stop();
                captureTimeoutTimer.Elapsed -= CaptureTimeoutTimerTimeout;
                captureTimeoutTimer = null;
            }
        }

        private void CaptureTimeoutTimerTimeout(object sender, EventArgs e)
        {
            Log.Debug("Camera activated timeout");
            // This trigger is only permitted in Activated. Firing it in any other state lands in
            // the unhandled-trigger log.
            TriggerEvent(SilhouetteStarTrigger.CaptureTimeout);
        }

        private void StartCameraActivatedTimer()
        {
            captureTimeoutTimer.Start();
        }

        private void StopCameraActivatedTimer()
        {
            captureTimeoutTimer.Stop();
        }

        private void ConfigureStateMachine()
        {
            // Triggers that are invalid for the current state are logged and ignored, not thrown.
            stateMachine.OnUnhandledTrigger(OnUnhandledTrigger);

            stateMachine.Configure(SilhouetteStarState.Disconnected)
                .Permit(SilhouetteStarTrigger.SilhouetteStarPluggedIn, SilhouetteStarState.Connected);

            stateMachine.Configure(SilhouetteStarState.Connected)
                .Permit(SilhouetteStarTrigger.SilhouetteStarUnplugged, SilhouetteStarState.Disconnected)
                .PermitIf(SilhouetteStarTrigger.TriggerPressed, SilhouetteStarState.Activated, () => CurrentPatient() != null)
                .OnEntry(DeactivateCamera);

            stateMachine.Configure(SilhouetteStarState.Activated)
                .Permit(SilhouetteStarTrigger.TriggerPressed, SilhouetteStarState.Capture)
                .Permit(SilhouetteStarTrigger.CaptureTimeout, SilhouetteStarState.Connected)
                .Permit(SilhouetteStarTrigger.DeactivateSilhouetteStar, SilhouetteStarState.Connected)
                .Permit(SilhouetteStarTrigger.SilhouetteStarUnplugged, SilhouetteStarState.Disconnected)
                .OnEntry(ActivateCamera)
                .OnEntry(StartCameraActivatedTimer)
                .OnExit(StopCameraActivatedTimer);

            stateMachine.Configure(SilhouetteStarState.Capture)
                .Permit(SilhouetteStarTrigger.CaptureFinished, SilhouetteStarState.Activated)
                .Permit(SilhouetteStarTrigger.CaptureFailed, SilhouetteStarState.Activated)
                .Permit(SilhouetteStarTrigger.SilhouetteStarUnplugged, SilhouetteStarState.Disconnected)
                .OnEntry(RunCaptureSdr);
        }

        /// <summary>
        /// The capture callback fires CaptureFinished or CaptureFailed itself; a callback that
        /// throws instead is logged and ends the capture as failed.
        /// </summary>
        private async void RunCaptureSdr()
        {
            try
            {
                await CaptureSdr();
            }
            catch (Exception ex)
            {
                Log.Error("Capture failed", ex);
                TriggerEvent(SilhouetteStarTrigger.CaptureFailed);
            }
        }

        private void OnUnhandledTrigger(SilhouetteStarState state, SilhouetteStarTrigger stateChangeTrigger)
        {
            Log.InfoFormat($"Ignored trigger {stateChangeTrigger} while in state {state}");
        }

        /// <summary>
        ///     Public method to trigger an event in the state machine
        /// </summary>
        /// <param name="trigger">The event trigger to process</param>
        public void TriggerEvent(SilhouetteStarTrigger trigger)
        {
            Log.Debug($"Trigger event {trigger} while in {stateMachine.State}");

            stateMachine.Fire(trigger);
        }
    }
}
