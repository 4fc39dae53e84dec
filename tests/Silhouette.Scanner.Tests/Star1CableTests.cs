using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Galtetec.Scanner;
using Silhouette.Common.EventAggregation;
using Silhouette.M2.Models;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.Star1Cable;
using Silhouette.Scanner.uEye.IDS;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    /// <summary>
    /// Runs ConnectionManager and Star1CableController together on one aggregator, with central,
    /// SignalR, conversion and sound all replaced by fakes.
    /// </summary>
    public class Star1CableTests
    {
        /// <summary>
        /// Records every send as a string, in order. Every send succeeds.
        /// </summary>
        private sealed class CablePort : ICableSerialPort
        {
            public List<string> Sent { get; } = new List<string>();
            public bool SendCommand(Star1CableCommand command) { Sent.Add(command.ToString()); return true; }
            public bool SendConfigurationSettings(uint powerFrequency) { Sent.Add("Configuration " + powerFrequency); return true; }
            public bool SendPacketReceived(uint packetNumber, bool valid) { Sent.Add($"Packet {packetNumber} {valid}"); return true; }
            public Task DisposeAsync() => Task.CompletedTask;
        }

        private sealed class PortHelper : ISerialPortHelper
        {
            public CablePort Port { get; } = new CablePort();
            public IReadOnlyList<string> GetPortNames() => new[] { "COM7" };
            public ICableSerialPort Create(string portName, IScannerSettings settings, IDataProcessorFactory dataProcessorFactory) => Port;
        }

        /// <summary>
        /// Update raises StateUpdated the way a browser update from central would.
        /// </summary>
        private sealed class Connection : ISignalRConnection
        {
            public event Action CameraUnpaired;
            public event Action<CameraCommand, object> CameraCommand;
            public event Action<StarState> StateUpdated;
            public event Action Closed;
            public Uri SilhouetteCentralUri => null;
            public void Connect() { }
            public void Disconnect() { }
            public void NotifyShutdown() { }
            public void SendCommand(CameraCommand command, object data = null) { }
            public void Dispose() { }
            public void Update(StarState state) => StateUpdated?.Invoke(state);
        }

        /// <summary>
        /// Keeps the scanner it was created for, so the test can check which camera the controller
        /// connected.
        /// </summary>
        private sealed class ConnectionFactory : ISignalRConnectionFactory
        {
            public Connection Connection { get; } = new Connection();
            public ISilhouetteScanner Scanner { get; private set; }
            public ISignalRConnection Create(Uri silhouetteCentralUri, string sessionId, ISilhouetteScanner scanner) { Scanner = scanner; return Connection; }
        }

        /// <summary>
        /// One object serves as both network and monitor and is passed twice. Ping throws, so these
        /// tests must not ping.
        /// </summary>
        private sealed class Central : IStar1CentralNetwork, IStar1CentralNetworkMonitor
        {
            public List<(SDR Sdr, Guid Patient, Guid Staff)> Uploads { get; } = new List<(SDR, Guid, Guid)>();
            public Task<HttpResponseMessage> Ping() => throw new NotSupportedException();
            /// <summary>
            /// Locked because uploads may run off the test thread.
            /// </summary>
            public Task<bool> UploadSdr(SDR sdr, Guid patientId, Guid staffId) { lock (Uploads) Uploads.Add((sdr, patientId, staffId)); return Task.FromResult(true); }
            public string SessionId => "session-7";
            public void RestartConnectionTimer() { }
        }

        /// <summary>
        /// Keeps the reassembled bytes and returns a canned SDR, so the tests check reassembly and
        /// not conversion.
        /// </summary>
        private sealed class Converter : ICableSdrConverter
        {
            public byte[] Data { get; private set; }
            public SDR Convert(CableSdrData sdrData) { Data = sdrData.Data; return TestSdr.Create(); }
        }

        private sealed class Sound : ISoundManager
        {
            public bool Mute { get; set; }
            public void PlayButtonPressedSound() { }
            public void PlayErrorSound() { }
            public void PlayShutterSound() { }
        }

        private static SensorInfoCableEvent SensorInfo(string serial) =>
            new SensorInfoCableEvent(new global::uEye.CAMINFO { SerNo = serial },
                new SENSORINFO { nMaxWidth = 2048, nMaxHeight = 1536 },
                new Star1Details { Serial = serial, Model = "2000", Revision = "02" });

        private static SdrDataPart Part(uint number, uint count, byte[] data) => new SdrDataPart(number, count, data, true);

        [Fact]
        public void Cable_controller_sends_its_commands_and_uploads_the_sdr_the_cable_sends()
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var settings = new TestSettings();
            var helper = new PortHelper();
            var connectionCheck = new TestTimer();
            // A real monitor is the host, so the manager and the controller share one scanner
            // list.
            var host = new SilhouetteScannerMonitor(settings, aggregator, null, new DataProcessorFactory(aggregator));
            var central = new Central();
            var converter = new Converter();
            var signalR = new ConnectionFactory();
            using (var manager = new ConnectionManager(host, settings, new DataProcessorFactory(aggregator), helper, connectionCheck, new TestTimer(), new TestTimer()))
            using (var controller = new Star1CableController(new Uri("http://127.0.0.1:9/"), new Sound(), host, central, central, converter, aggregator, new TestTimer(), signalR))
            {
                aggregator.Subscribe(manager);

                // The cable is looked for on every port and answers hello.
                connectionCheck.Fire();
                Assert.Equal(new[] { "Hello" }, helper.Port.Sent);
                aggregator.Publish(new HelloResponseEvent("COM7", 3));
                Assert.Equal(Star1CableState.SerialPortConnected, manager.CurrentState);
                Assert.Equal(new[] { "Hello", "Configuration 50", "SensorInfo" }, helper.Port.Sent);

                // The camera on the cable becomes the scanner the controller connects to central for.
                aggregator.Publish(SensorInfo("4102000001"));
                Assert.Equal(Star1CableState.CameraConnected, manager.CurrentState);
                Assert.Equal("4102000001", signalR.Scanner.SerialNumber);
                Assert.Equal(CameraModel.SilhouetteStar3MP, signalR.Scanner.Model);

                // A patient from central enables the camera.
                var patient = Guid.NewGuid();
                var staff = Guid.NewGuid();
                signalR.Connection.Update(new StarState { StaffUserId = staff, Patient = new PatientDto { Id = patient }, TimeStamp = DateTime.UtcNow });
                // A state that carries a patient enables the camera on the cable.
                Assert.Equal(Star1CableState.CameraEnabled, manager.CurrentState);
                Assert.Equal("EnableCamera", helper.Port.Sent.Last());

                // A trigger press, then the SDR in two parts, each acknowledged to the cable.
                helper.Port.Sent.Clear();
                aggregator.Publish(new TriggerPressedCableEvent());
                // The first part is exactly StandardPartLength long, so the second part's bytes
                // must follow it directly.
                var first = Enumerable.Repeat((byte)1, SdrDataPart.StandardPartLength).ToArray();
                // Parts arrive out of order. Each is acknowledged at once with its own number, and
                // they are joined by number.
                aggregator.Publish(new SdrPartReceivedEvent(Part(2, 2, new byte[] { 2, 2 })));
                aggregator.Publish(new SdrPartReceivedEvent(Part(1, 2, first)));
                Assert.Equal(new[] { "Packet 2 True", "Packet 1 True" }, helper.Port.Sent);

                // Only the first StandardPartLength + 2 bytes are compared, which are the bytes
                // the two parts fill.
                Assert.Equal(first.Concat(new byte[] { 2, 2 }), converter.Data.Take(SdrDataPart.StandardPartLength + 2));
                var upload = Assert.Single(central.Uploads);
                Assert.Equal(patient, upload.Patient);
                // The upload carries the patient and staff from the last state central sent.
                Assert.Equal(staff, upload.Staff);
            }
        }

        [Fact]
        public void Parts_missing_when_the_cable_falls_quiet_are_asked_for_again()
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var settings = new TestSettings();
            var helper = new PortHelper();
            var connectionCheck = new TestTimer();
            var sdrTimer = new TestTimer();
            var host = new SilhouetteScannerMonitor(settings, aggregator, null, new DataProcessorFactory(aggregator));
            var central = new Central();
            var signalR = new ConnectionFactory();
            using (var manager = new ConnectionManager(host, settings, new DataProcessorFactory(aggregator), helper, connectionCheck, new TestTimer(), new TestTimer()))
            using (var controller = new Star1CableController(new Uri("http://127.0.0.1:9/"), new Sound(), host, central, central, new Converter(), aggregator, sdrTimer, signalR))
            {
                aggregator.Subscribe(manager);
                connectionCheck.Fire();
                aggregator.Publish(new HelloResponseEvent("COM7", 3));
                aggregator.Publish(SensorInfo("4102000002"));
                signalR.Connection.Update(new StarState { StaffUserId = Guid.NewGuid(), Patient = new PatientDto { Id = Guid.NewGuid() }, TimeStamp = DateTime.UtcNow });

                aggregator.Publish(new TriggerPressedCableEvent());
                // Part 1 never arrives and part 3 arrives invalid.
                aggregator.Publish(new SdrPartReceivedEvent(Part(2, 3, new byte[] { 2 })));
                aggregator.Publish(new SdrPartReceivedEvent(new SdrDataPart(3, 3, null, false)));
                // Cleared so that only what the timeout sends is checked below.
                helper.Port.Sent.Clear();

                sdrTimer.Fire();
                // On the SDR timeout, every part missing or invalid is asked for again with a
                // negative acknowledgement, in part order.
                Assert.Equal(new[] { "Packet 1 False", "Packet 3 False" }, helper.Port.Sent);
                // An incomplete SDR is never uploaded.
                Assert.Empty(central.Uploads);
            }
        }
    }
}
