using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galtetec.Scanner;
using Silhouette.Common.EventAggregation;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.Star1Cable;
using Silhouette.Scanner.uEye.IDS;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    /// <summary>
    /// Drives ConnectionManager through fake ports and TestTimers that fire only when the test
    /// calls Fire.
    /// </summary>
    public class ConnectionManagerTests
    {
        /// <summary>
        /// Records every send as a string, in the order it was sent. Setting Fails makes every send
        /// report failure.
        /// </summary>
        private sealed class CablePort : ICableSerialPort
        {
            public List<string> Sent { get; } = new List<string>();
            public bool Fails { get; set; }
            public bool Disposed { get; private set; }
            public bool SendCommand(Star1CableCommand command) { Sent.Add(command.ToString()); return !Fails; }
            public bool SendConfigurationSettings(uint powerFrequency) { Sent.Add("Configuration " + powerFrequency); return !Fails; }
            public bool SendPacketReceived(uint packetNumber, bool valid) { Sent.Add($"Packet {packetNumber} {valid}"); return !Fails; }
            public Task DisposeAsync() { Disposed = true; return Task.CompletedTask; }
        }

        /// <summary>
        /// Offers one port name and always returns the same port, so all sends land in one list.
        /// </summary>
        private sealed class PortHelper : ISerialPortHelper
        {
            public CablePort Port { get; } = new CablePort();
            public IReadOnlyList<string> GetPortNames() => new[] { "COM7" };
            public ICableSerialPort Create(string portName, IScannerSettings settings, IDataProcessorFactory dataProcessorFactory) => Port;
        }

        private sealed class Host : IScannerMonitorHost
        {
            public List<string> Calls { get; } = new List<string>();
            public void ScannerInserted(ISilhouetteScanner scanner) => Calls.Add($"inserted {scanner.SerialNumber} {scanner.Model}");
            public void ScannerRemoved(ISilhouetteScanner scanner) => Calls.Add($"removed {scanner.SerialNumber}");
        }

        /// <summary>
        /// The serial goes into both the camera info and the cable details.
        /// </summary>
        private static SensorInfoCableEvent SensorInfo(string serial) =>
            new SensorInfoCableEvent(new global::uEye.CAMINFO { SerNo = serial },
                new SENSORINFO { nMaxWidth = 2560, nMaxHeight = 1920 },
                new Star1Details { Serial = serial, Model = "2005", Revision = "01" });

        [Fact]
        public void Cable_is_greeted_then_configured_and_its_camera_enabled_and_acknowledged()
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var helper = new PortHelper();
            var host = new Host();
            var connectionCheck = new TestTimer();
            var ping = new TestTimer();
            // The timers are passed as connection check, an unnamed one, then ping; the order
            // matters to the constructor.
            using (var manager = new ConnectionManager(host, new TestSettings(), new DataProcessorFactory(aggregator), helper, connectionCheck, new TestTimer(), ping))
            {
                // Without this subscription the manager receives none of the published events.
                aggregator.Subscribe(manager);

                // Firing the connection check greets the port with Hello.
                connectionCheck.Fire();
                aggregator.Publish(new HelloResponseEvent("COM7", 3));
                Assert.Equal(Star1CableState.SerialPortConnected, manager.CurrentState);
                // The ping timer runs only once the port is connected.
                Assert.True(ping.Running);

                aggregator.Publish(SensorInfo("4105000001"));
                Assert.Equal(Star1CableState.CameraConnected, manager.CurrentState);
                Assert.Equal(new[] { "inserted 4105000001 SilhouetteStar5MP" }, host.Calls);

                aggregator.Publish(new SendCameraStatusEvent(true));
                aggregator.Publish(new SendPacketReceivedEvent(4, true));
                aggregator.Publish(new SendCameraStatusEvent(false));
                // Configuration and SensorInfo follow the hello answer. The camera is disabled as
                // soon as it connects, and every status, acknowledgement and disable is sent in
                // the order it was published.
                Assert.Equal(new[] { "Hello", "Configuration 50", "SensorInfo", "DisableCamera", "EnableCamera", "Packet 4 True", "DisableCamera" }, helper.Port.Sent);

                aggregator.Publish(new CameraUnpluggedCableEvent());
                // Unplugging the camera keeps the serial port connected and reports the scanner
                // removed.
                Assert.Equal(Star1CableState.SerialPortConnected, manager.CurrentState);
                Assert.Equal("removed 4105000001", host.Calls.Last());
            }
        }

        [Fact]
        public void A_failed_send_closes_the_connection_and_the_search_starts_again()
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var helper = new PortHelper();
            var connectionCheck = new TestTimer();
            using (var manager = new ConnectionManager(new Host(), new TestSettings(), new DataProcessorFactory(aggregator), helper, connectionCheck, new TestTimer(), new TestTimer()))
            {
                aggregator.Subscribe(manager);
                connectionCheck.Fire();
                // Fails is set after Hello has already been sent, so the first failing send is the
                // configuration that follows the answer.
                helper.Port.Fails = true;
                aggregator.Publish(new HelloResponseEvent("COM7", 3));

                Assert.Equal(Star1CableState.NotConnected, manager.CurrentState);
                // After the failure the connection check runs again, to search for the cable anew.
                Assert.True(connectionCheck.Running);
            }
        }

        [Fact]
        public void Disposing_while_searching_closes_the_port_being_greeted()
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var helper = new PortHelper();
            var connectionCheck = new TestTimer();
            // Not subscribed: only Dispose is under test, with a port greeted but never answered.
            var manager = new ConnectionManager(new Host(), new TestSettings(), new DataProcessorFactory(aggregator), helper, connectionCheck, new TestTimer(), new TestTimer());
            connectionCheck.Fire();

            manager.Dispose();

            Assert.True(helper.Port.Disposed);
        }

        [Fact]
        public void Cable_of_an_unsupported_version_is_not_used()
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var helper = new PortHelper();
            var connectionCheck = new TestTimer();
            using (var manager = new ConnectionManager(new Host(), new TestSettings(), new DataProcessorFactory(aggregator), helper, connectionCheck, new TestTimer(), new TestTimer()))
            {
                aggregator.Subscribe(manager);
                connectionCheck.Fire();
                // An answer with version 1 is refused.
                aggregator.Publish(new HelloResponseEvent("COM7", 1));

                Assert.Equal(Star1CableState.CableNotSupported, manager.CurrentState);
                // CableNotSupported stays put even when a later answer has a supported version.
                aggregator.Publish(new HelloResponseEvent("COM7", 3));
                Assert.Equal(Star1CableState.CableNotSupported, manager.CurrentState);
            }
        }
    }
}
