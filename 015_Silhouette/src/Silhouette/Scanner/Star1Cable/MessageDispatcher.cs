/*
 * Turns each rebuilt cable message into an event on the event aggregator, decoding the payload
 * where the event needs it. The port name given at construction goes into HelloResponseEvent so
 * the connection logic can tell which port answered. Every publish passes false as its second
 * argument.
 */
namespace Silhouette.Scanner.Star1Cable
{
    using System;
    using log4net;
    using Silhouette.Common.EventAggregation;

    public sealed class MessageDispatcher : IMessageDispatcher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MessageDispatcher));
        private readonly string portName;
        private readonly IEventAggregator eventAggregator;

        public MessageDispatcher(string portName, IEventAggregator eventAggregator)
        {
            this.portName = portName ?? throw new ArgumentNullException(nameof(portName));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        public void Post(Star1CableMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // SdrPacket and HelloResponse are logged at verbose level and every other command at
            // debug level.
            if (message.Command == Star1CableCommand.SdrPacket || message.Command == Star1CableCommand.HelloResponse)
            {
                Log.VerboseFormat("Received command {0}", message.Command);
            }
            else
            {
                Log.DebugFormat("Received command {0}", message.Command);
            }

            switch (message.Command)
            {
                case Star1CableCommand.CameraPluggedIn:
                    eventAggregator.Publish<CameraPluggedInCableEvent>(false);
                    break;

                case Star1CableCommand.CameraUnplugged:
                    eventAggregator.Publish<CameraUnpluggedCableEvent>(false);
                    break;

                case Star1CableCommand.TriggerPressed:
                    eventAggregator.Publish<TriggerPressedCableEvent>(false);
                    break;

                // Hash validity travels inside the part, so an invalid hash does not stop the
                // event from being published.
                case Star1CableCommand.SdrPacket:
                    var part = message.GetSdrPart();
                    var evt = new SdrPartReceivedEvent(part);
                    eventAggregator.Publish(evt, false);
                    break;

                case Star1CableCommand.HelloResponse:
                    var cableVersion = message.GetCableVersion();
                    eventAggregator.Publish(new HelloResponseEvent(portName, cableVersion), false);
                    break;

                // All three parsers read the same SensorInfo payload at different offsets.
                case Star1CableCommand.SensorInfo:
                    var caminfo = message.GetCamInfo();
                    var sensorInfo = message.GetSensorInfo();
                    var starInfo = message.GetStarInfo();
                    eventAggregator.Publish(new SensorInfoCableEvent(caminfo, sensorInfo, starInfo), false);
                    break;

                // The cable echoes the enable or disable command back; it is published as a
                // CameraStatusResponse saying which one, and that stops the response check timer.
                case Star1CableCommand.EnableCamera:
                    eventAggregator.Publish(new CameraStatusResponse(true), false);
                    break;

                case Star1CableCommand.DisableCamera:
                    eventAggregator.Publish(new CameraStatusResponse(false), false);
                    break;

                // Unknown commands are dropped, while Hello and any command not listed throw.
                case Star1CableCommand.Unknown:
                    break;

                case Star1CableCommand.Hello:
                default:
                    throw new Exception($"Unhandled message: {message.Command}");
            }
        }
    }
}
