/*
 * Finds which serial port the cable is on, keeps that link alive, and tracks whether a camera is
 * attached and enabled, all through a Stateless state machine. Events from the message layer
 * arrive through the Handle methods and become triggers. The state machine's entry and exit
 * actions then send commands, start or stop the three timers, and tell the host when a scanner is
 * inserted or removed. While NotConnected, the connection check timer probes every serial port
 * with Hello until one answers with a supported version; that port becomes the connected cable and
 * the other ports are disposed. The pending-port list is shared between the timer thread and the
 * event handlers under a single lock.
 */
namespace Silhouette.Scanner.Star1Cable
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Galtetec.Scanner;
    using Common.EventAggregation;
    using log4net;
    using Stateless;

    public sealed class ConnectionManager : IDisposable,
        IListener<CameraUnpluggedCableEvent>,
        IListener<CameraPluggedInCableEvent>,
        IListener<SensorInfoCableEvent>,
        IListener<HelloResponseEvent>,
        IListener<SendCameraStatusEvent>,
        IListener<SendPacketReceivedEvent>,
        IListener<CameraStatusResponse>,
        IListener<SerialPortClosed>,
        IListener<WindowsSessionChangedEvent>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectionManager));
        private readonly IDataProcessorFactory dataProcessorFactory;
        private readonly IScannerMonitorHost host;
        private readonly ISerialPortHelper serialPortHelper;
        /// <summary>
        /// Runs only while in NotConnected; each tick refreshes the port list and sends Hello
        /// probes.
        /// </summary>
        private readonly ITimer connectionCheckTimer;
        /// <summary>
        /// Started after an enable or disable command is sent. A CameraStatusResponse stops it; if
        /// it elapses first, the link is treated as closed.
        /// </summary>
        private readonly ITimer responseCheckTimer;
        /// <summary>
        /// Runs while in SerialPortConnected or its substates and sends a Hello on every tick.
        /// </summary>
        private readonly ITimer pingTimer;
        private readonly IScannerSettings settings;
        /// <summary>
        /// Serializes changes to possibleConnections and the choice of connectedCable between the
        /// connection check timer and the hello handler.
        /// </summary>
        private readonly object connectionCheckLock = new object();
        /// <summary>
        /// Holds one entry per serial port name seen while searching. It is emptied when a cable is
        /// chosen or when the connection is cleared.
        /// </summary>
        private readonly List<CableSerialPortConnection> possibleConnections = new List<CableSerialPortConnection>();
        private readonly StateMachine<Star1CableState, Star1CableTrigger> stateMachine = new StateMachine<Star1CableState, Star1CableTrigger>(Star1CableState.StateMachineInitialising);

        /// <summary>
        /// Set only when a hello arrives from one of the pending ports, and reset to null whenever
        /// the connection is cleared.
        /// </summary>
        private CableSerialPortConnection connectedCable;
        /// <summary>
        /// Created from a sensor info reply that carries a serial number, and set back to null when
        /// the CameraConnected state is left.
        /// </summary>
        private Star1CableScanner scanner;

        public ConnectionManager(
            IScannerMonitorHost host,
            IScannerSettings settings,
            IDataProcessorFactory dataProcessorFactory,
            ISerialPortHelper serialPortHelper,
            ITimer connectionCheckTimer,
            ITimer responseCheckTimer,
            ITimer pingTimer)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.dataProcessorFactory = dataProcessorFactory ?? throw new ArgumentNullException(nameof(dataProcessorFactory));
            this.serialPortHelper = serialPortHelper ?? throw new ArgumentNullException(nameof(serialPortHelper));
            this.connectionCheckTimer = connectionCheckTimer ?? throw new ArgumentNullException(nameof(connectionCheckTimer));
            this.pingTimer = pingTimer ?? throw new ArgumentNullException(nameof(pingTimer));
            this.responseCheckTimer = responseCheckTimer ?? throw new ArgumentNullException(nameof(responseCheckTimer));

            // Configuration has to be in place before the first Fire. Entering NotConnected clears
            // any connections and starts the connection check timer.
            ConfigureStateMachine();
            stateMachine.Fire(Star1CableTrigger.InitialiseStateMachine);

            this.connectionCheckTimer.Elapsed += ConnectionCheckTimerOnElapsed;
            this.responseCheckTimer.Elapsed += ResponseCheckTimerOnElapsed;
            this.pingTimer.Elapsed += PingTimerOnElapsed;
        }

        public ISilhouetteScanner Scanner => scanner;

        public Star1CableState CurrentState => stateMachine.State;

        /// <summary>
        /// Asks the cable to disable the camera and ignores any failure, then stops the search,
        /// disposes the scanner and releases every port. This works directly on the fields rather
        /// than firing triggers.
        /// </summary>
        public void Dispose()
        {
            try
            {
                connectedCable?.CableSerialPort?.SendCommand(Star1CableCommand.DisableCamera);
            }
            catch
            {
                // Best effort
            }

            connectionCheckTimer.Stop();
            scanner?.Dispose();
            ClearCurrentConnection();
        }

        public void Handle(CameraPluggedInCableEvent receivedEvent)
        {
            Log.Debug("Star1Cable Camera Plugged In");
            // Both sends return early while NotConnected. The SensorInfo reply is handled by the
            // SensorInfoCableEvent handler, which decides whether a camera is really present.
            SendConfigurationSettings();
            SendCommand(Star1CableCommand.SensorInfo);
        }

        public void Handle(CameraUnpluggedCableEvent receivedEvent)
        {
            Log.Debug("Star1Cable Camera Unplugged");
            // Only CameraConnected and its substate permit this trigger, which leads back to
            // SerialPortConnected; in any other state it is logged as ignored.
            stateMachine.Fire(Star1CableTrigger.CameraUnplugged);
        }

        public void Handle(HelloResponseEvent receivedEvent)
        {
            // From NotConnected an unsupported version moves to CableNotSupported, which permits
            // no triggers, so every later trigger is logged as unhandled. In other states the
            // trigger itself goes unhandled.
            if (!settings.SupportedStar1CableVersions.Contains(receivedEvent.CableVersion))
            {
                if (settings.SupportedStar1CableVersions.Any())
                {
                    var supportedVersionsString = string.Join(", ", settings.SupportedStar1CableVersions);
                    Log.ErrorFormat("Star1Cable verison {0} detected. SilhouetteConnect only supports version(s) {1}", receivedEvent.CableVersion, supportedVersionsString);
                }
                else
                {
                    Log.ErrorFormat("Star1Cable verison {0} detected. SilhouetteConnect does not support any versions.", receivedEvent.CableVersion);
                }
                stateMachine.Fire(Star1CableTrigger.UnsupportedCableVersion);
                return;
            }

            bool cablePresent;

            // The lock stops the timer from changing possibleConnections while the answering port
            // is chosen. HelloReceived is permitted only from NotConnected, so replies to the
            // periodic pings in later states take the ignore branch.
            lock (connectionCheckLock)
            {
                if (!stateMachine.CanFire(Star1CableTrigger.HelloReceived))
                {
                    Log.VerboseFormat("Ignoring hello response in state {0}", stateMachine.State);
                    return;
                }

                SetConnectedCable(receivedEvent);
                cablePresent = connectedCable != null;
            }

            // Fire runs outside the lock. The entry actions of SerialPortConnected then send the
            // configuration, request sensor info and start the ping timer.
            if (cablePresent)
            {
                Log.InfoFormat("{0}: Received hello from cable version {1}", receivedEvent.PortName, receivedEvent.CableVersion);
                stateMachine.Fire(Star1CableTrigger.HelloReceived);
            }
            else
            {
                Log.WarnFormat("{0}: Received hello, but connection failed.", receivedEvent.PortName);
            }
        }

        /// <summary>
        /// Keeps the pending connection whose port name matches the reply, disposes every other
        /// one, and empties the list. If no name matches, connectedCable keeps its value, which is
        /// null after NotConnected's entry action.
        /// </summary>
        private void SetConnectedCable(HelloResponseEvent receivedEvent)
        {
            foreach (var connection in possibleConnections)
            {
                if (connection.PortName == receivedEvent.PortName)
                {
                    connectedCable = connection;
                }
                else
                {
                    connection.Dispose();
                }
            }
            possibleConnections.Clear();
        }

        public void Handle(SendPacketReceivedEvent receivedEvent)
        {
            // A null cable or port gives null, which does not equal false, so only an explicit
            // send failure resets the link.
            if (connectedCable?.CableSerialPort?.SendPacketReceived(receivedEvent.Number, receivedEvent.Valid) == false)
            {
                Log.Debug("Send failed: Triggering SerialConnectionClosed");
                stateMachine.Fire(Star1CableTrigger.SerialConnectionClosed);
            }
        }

        public void Handle(CameraStatusResponse receivedEvent)
        {
            // Any status reply, whether enabled or not, counts as the answer the response check
            // timer is waiting for.
            responseCheckTimer.Stop();
        }

        public void Handle(SensorInfoCableEvent receivedEvent)
        {
            // An empty serial number in the camera info means the cable reported that no camera is
            // attached.
            if (string.IsNullOrWhiteSpace(receivedEvent.CamInfo.SerNo))
            {
                Log.Debug("Star1Cable SensorInfo: No Camera");
                return;
            }

            var cameraModel = receivedEvent.SensorInfo.GetCameraModel();
            var star1Details = receivedEvent.StarInfo;

            Log.InfoFormat("Star1Cable SensorInfo. Model: {0} Revision: {1} Serial: {2}", cameraModel, star1Details.Revision, star1Details.Serial);

            // The scanner is assigned before firing so that NotifyHostCameraConnected, which runs
            // on entry to CameraConnected, passes this instance to the host.
            scanner = new Star1CableScanner(
                receivedEvent.StarInfo.Serial,
                receivedEvent.StarInfo.Revision,
                cameraModel);

            stateMachine.Fire(Star1CableTrigger.CameraPluggedIn);
        }

        public void Handle(SendCameraStatusEvent receivedEvent)
        {
            var trigger = receivedEvent.Enabled
                              ? Star1CableTrigger.EnableCamera
                              : Star1CableTrigger.DisableCamera;

            // Fires only when the current state, including rules inherited from superstates,
            // permits the trigger. Requests arriving in other states are dropped silently instead
            // of reaching the unhandled-trigger log.
            if (stateMachine.CanFire(trigger))
            {
                stateMachine.Fire(trigger);
            }
        }

        public void Handle(SerialPortClosed receivedEvent)
        {
            // From SerialPortConnected or its substates this returns to NotConnected. In
            // NotConnected it re-enters the state, which clears and restarts the search.
            stateMachine.Fire(Star1CableTrigger.SerialConnectionClosed);
        }

        public void Handle(WindowsSessionChangedEvent receivedEvent)
        {
            var trigger = receivedEvent.Active
                              ? Star1CableTrigger.WindowsSessionActivated
                              : Star1CableTrigger.WindowsSessionDeactivated;
            // Deactivation from NotConnected or a connected state moves to WindowsInactive, whose
            // entry action releases every port. Activation there restarts the search in
            // NotConnected.
            stateMachine.Fire(trigger);
        }

        private void ConnectionCheckTimerOnElapsed(object sender, EventArgs e)
        {
            try
            {
                // Ticks are serialized with the hello handler on this lock. Any exception is
                // logged and then rethrown to the timer's caller.
                lock (connectionCheckLock)
                {
                    CheckForCableConnectionImpl();
                }
            }
            catch (Exception ex)
            {
                Log.DebugFormat("Connection Check Error: {0}", ex.Message);
                throw;
            }
        }

        private void ResponseCheckTimerOnElapsed(object sender, EventArgs e)
        {
            Log.Info("No response received to status message. Closing serial port.");
            // Handled the same way as a closed serial port, so a connected machine falls back to
            // NotConnected and the search starts again.
            stateMachine.Fire(Star1CableTrigger.SerialConnectionClosed);
        }

        private void PingTimerOnElapsed(object sender, EventArgs e)
        {
            // The result is discarded because a failed send already fires SerialConnectionClosed
            // inside SendCommand.
            SendCommand(Star1CableCommand.Hello);
        }

        private void ConfigureStateMachine()
        {
            // With this handler set, a trigger that the current state does not permit is logged
            // rather than making Stateless throw.
            stateMachine.OnUnhandledTrigger(OnUnhandledTrigger);
            stateMachine.OnTransitioned(OnTransitioned);

            stateMachine
                .Configure(Star1CableState.StateMachineInitialising)
                .Permit(Star1CableTrigger.InitialiseStateMachine, Star1CableState.NotConnected);

            // No transitions are permitted out of this state, so after a version rejection every
            // trigger goes to OnUnhandledTrigger.
            stateMachine.Configure(Star1CableState.CableNotSupported)
                        .OnEntry(ClearCurrentConnection);

            stateMachine
                .Configure(Star1CableState.WindowsInactive)
                .Ignore(Star1CableTrigger.WindowsSessionDeactivated)
                .Permit(Star1CableTrigger.WindowsSessionActivated, Star1CableState.NotConnected)
                .OnEntry(ClearCurrentConnection);

            stateMachine
                .Configure(Star1CableState.NotConnected)
                .Ignore(Star1CableTrigger.WindowsSessionActivated)
                .Permit(Star1CableTrigger.WindowsSessionDeactivated, Star1CableState.WindowsInactive)
                .Permit(Star1CableTrigger.HelloReceived, Star1CableState.SerialPortConnected)
                .Permit(Star1CableTrigger.CameraPluggedIn, Star1CableState.CameraConnected)
                .Permit(Star1CableTrigger.UnsupportedCableVersion, Star1CableState.CableNotSupported)
                .PermitReentry(Star1CableTrigger.SerialConnectionClosed)
                .OnEntry(ClearCurrentConnection)
                .OnEntry(StartConnectionCheckTimer)
                .OnExit(StopConnectionCheckTimer);

            stateMachine
                .Configure(Star1CableState.SerialPortConnected)
                .Ignore(Star1CableTrigger.WindowsSessionActivated)
                .Permit(Star1CableTrigger.WindowsSessionDeactivated, Star1CableState.WindowsInactive)
                .Permit(Star1CableTrigger.CameraPluggedIn, Star1CableState.CameraConnected)
                .Permit(Star1CableTrigger.SerialConnectionClosed, Star1CableState.NotConnected)
                .OnEntry(SendConfigurationSettings)
                .OnEntry(RequestScannerInfo)
                .OnEntry(StartPingTimer)
                .OnExit(StopPingTimer);

            // As a substate, CameraConnected inherits the transitions of SerialPortConnected,
            // including SerialConnectionClosed back to NotConnected and WindowsSessionDeactivated.
            stateMachine
                .Configure(Star1CableState.CameraConnected)
                .SubstateOf(Star1CableState.SerialPortConnected)
                .Permit(Star1CableTrigger.CameraUnplugged, Star1CableState.SerialPortConnected)
                .Permit(Star1CableTrigger.EnableCamera, Star1CableState.CameraEnabled)
                .OnEntry(DisableCamera)
                .OnEntry(NotifyHostCameraConnected)
                .OnExit(NotifyHostScannerDisconnected);

            // Any exit from CameraEnabled sends DisableCamera through the exit action, including
            // inherited transitions such as SerialConnectionClosed.
            stateMachine
                .Configure(Star1CableState.CameraEnabled)
                .SubstateOf(Star1CableState.CameraConnected)
                .Permit(Star1CableTrigger.DisableCamera, Star1CableState.CameraConnected)
                .OnEntry(EnableCamera)
                .OnExit(DisableCamera);
        }

        private void StopPingTimer()
        {
            pingTimer.Stop();
        }

        private void StartPingTimer()
        {
            pingTimer.Start();
        }

        private void StopConnectionCheckTimer()
        {
            connectionCheckTimer.Stop();
        }

        private void StartConnectionCheckTimer()
        {
            connectionCheckTimer.Start();
        }

        /// <summary>
        /// Disposes the pending ports under the lock, then disposes the connected cable outside it.
        /// Runs on entry to NotConnected, WindowsInactive and CableNotSupported, and from Dispose.
        /// </summary>
        private void ClearCurrentConnection()
        {
            lock (connectionCheckLock)
            {
                possibleConnections.ForEach(DisposeConnection);
                possibleConnections.Clear();
            }
            DisposeConnectedCable();
        }

        /// <summary>
        /// Disposal failures are logged as warnings and swallowed, so one bad port does not stop
        /// the others from being released.
        /// </summary>
        private static void DisposeConnection(CableSerialPortConnection cableConnection)
        {
            try
            {
                cableConnection?.Dispose();
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Error disposing cable connection. {1}: {0}", ex.Message, ex.GetType());
            }
        }

        private void DisposeConnectedCable()
        {
            DisposeConnection(connectedCable);
            connectedCable = null;
        }

        /// <summary>
        /// The response timer starts only when the send did not report failure; a
        /// CameraStatusResponse stops it again.
        /// </summary>
        private void DisableCamera()
        {
            if (SendCommand(Star1CableCommand.DisableCamera))
            {
                StartResponseCheckTimer();
            }
        }

        private void EnableCamera()
        {
            if (SendCommand(Star1CableCommand.EnableCamera))
            {
                StartResponseCheckTimer();
            }
        }

        private void StartResponseCheckTimer()
        {
            responseCheckTimer.Start();
        }

        private void RequestScannerInfo()
        {
            SendCommand(Star1CableCommand.SensorInfo);
        }

        private void SendConfigurationSettings()
        {
            // Handle(CameraPluggedInCableEvent) can call this in any state, so nothing is sent
            // while NotConnected.
            if (stateMachine.State == Star1CableState.NotConnected)
            {
                return;
            }

            // The power frequency setting is sent as a uint. A failed send resets the link.
            if (connectedCable?.CableSerialPort?.SendConfigurationSettings((uint)settings.PowerFrequency) == false)
            {
                stateMachine.Fire(Star1CableTrigger.SerialConnectionClosed);
            }
        }

        /// <summary>
        /// Returns false while NotConnected, or when the port reports a failed send, which also
        /// fires SerialConnectionClosed. With no connected cable the null-conditional result is
        /// null, so the method returns true without sending anything.
        /// </summary>
        private bool SendCommand(Star1CableCommand command)
        {
            if (stateMachine.State == Star1CableState.NotConnected)
            {
                return false;
            }

            if (connectedCable?.CableSerialPort?.SendCommand(command) == false)
            {
                Log.Info("Send failed: Triggering SerialConnectionClosed");
                stateMachine.Fire(Star1CableTrigger.SerialConnectionClosed);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tells the connection check loop whether to keep probing ports or to give up and reset.
        /// </summary>
        private enum ProcessConnectionResult
        {
            Continue,
            MaxRetriesReached
        }

        private void OnTransitioned(StateMachine<Star1CableState, Star1CableTrigger>.Transition transition)
        {
            Log.InfoFormat(
                "Transitioning from {0} to {1} due to trigger {2}",
                transition.Source,
                transition.Destination,
                transition.Trigger);
        }

        private void OnUnhandledTrigger(Star1CableState state, Star1CableTrigger trigger)
        {
            Log.InfoFormat("Ignored trigger {0} while in state {1}", trigger, state);
        }

        private void NotifyHostCameraConnected()
        {
            host.ScannerInserted(scanner);
        }

        /// <summary>
        /// Refreshes the list first, then processes each pending port in turn. When a port runs out
        /// of Hello retries, the machine re-enters NotConnected, which disposes and clears the
        /// whole list. Returning at once keeps the foreach from continuing over that cleared list.
        /// </summary>
        private void CheckForCableConnectionImpl()
        {
            UpdatePossibleConnectionList();
            if (!possibleConnections.Any())
            {
                return;
            }

            foreach (var possibleConnection in possibleConnections)
            {
                var result = ProcessConnection(possibleConnection);
                if (result == ProcessConnectionResult.MaxRetriesReached)
                {
                    Log.InfoFormat("No response after {0} HELLO messages. Resetting.", possibleConnection.HelloAttempts);
                    stateMachine.Fire(Star1CableTrigger.SerialConnectionClosed);
                    return;
                }
            }
        }

        /// <summary>
        /// A connected port gets a Hello on each tick while HelloAttempts is 0 to 4, which takes it
        /// to 5; the next tick returns MaxRetriesReached. A port that is not Connected gets another
        /// TryConnect that opens it through the helper. The Hello sent after a successful connect
        /// does not add to HelloAttempts.
        /// </summary>
        private ProcessConnectionResult ProcessConnection(CableSerialPortConnection connection)
        {
            if (connection.State == Star1SerialState.Connected)
            {
                if (connection.HelloAttempts < 5)
                {
                    connection.CableSerialPort.SendCommand(Star1CableCommand.Hello);
                    connection.HelloAttempts++;
                }
                else
                {
                    return ProcessConnectionResult.MaxRetriesReached;
                }
            }
            else if (connection.TryConnect(name => serialPortHelper.Create(name, settings, dataProcessorFactory)))
            {
                connection.CableSerialPort.SendCommand(Star1CableCommand.Hello);
            }

            return ProcessConnectionResult.Continue;
        }

        private void UpdatePossibleConnectionList()
        {
            // Adds only ports that are not already tracked, using an ordinal name comparison. Null
            // or empty names are skipped, and ports that disappear are not removed here.
            var allPortNames = serialPortHelper.GetPortNames();

            foreach (var portName in allPortNames)
            {
                if (string.IsNullOrEmpty(portName))
                {
                    continue;
                }

                bool newPort;
                newPort = possibleConnections.All(c => !c.PortName.Equals(portName, StringComparison.Ordinal));

                if (newPort)
                {
                    possibleConnections.Add(new CableSerialPortConnection(portName));
                }
            }
        }

        /// <summary>
        /// Exit action of CameraConnected. The null check stops the host from being notified twice,
        /// or being notified when no scanner exists.
        /// </summary>
        private void NotifyHostScannerDisconnected()
        {
            if (scanner != null)
            {
                host.ScannerRemoved(scanner);
                scanner = null;
            }
        }
    }
}
