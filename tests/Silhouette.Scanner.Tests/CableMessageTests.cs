using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Silhouette.Common.EventAggregation;
using Silhouette.Scanner.Star1Cable;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    public class CableMessageTests
    {
        private sealed class Recorder :
            IListener<HelloResponseEvent>,
            IListener<CameraPluggedInCableEvent>,
            IListener<SdrPartReceivedEvent>
        {
            public readonly List<Event> Events = new List<Event>();
            public void Handle(HelloResponseEvent receivedEvent) => Events.Add(receivedEvent);
            public void Handle(CameraPluggedInCableEvent receivedEvent) => Events.Add(receivedEvent);
            public void Handle(SdrPartReceivedEvent receivedEvent) => Events.Add(receivedEvent);
        }

        /// <summary>
        /// The asserts right after feeding need each event delivered by the time BytesReceived
        /// returns.
        /// </summary>
        private static (IDataProcessor, Recorder) CreateProcessor(string portName)
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var recorder = new Recorder();
            aggregator.Subscribe(recorder);
            return (new DataProcessorFactory(aggregator).Create(portName), recorder);
        }

        /// <summary>
        /// A 12-byte header followed by the version as a big-endian uint32 at offset 12.
        /// </summary>
        private static byte[] HelloResponse(uint version)
        {
            var msg = new byte[16];
            Star1CableMessageUtil.PopulateMessageHeader(msg, Star1CableCommand.HelloResponse);
            BigEndianUtil.WriteUInt32(msg, 12, version);
            return msg;
        }

        /// <summary>
        /// Each cut is the end offset of a chunk, and the last chunk runs to the end. Cuts must
        /// ascend within the stream, or a chunk length turns negative.
        /// </summary>
        private static void Feed(IDataProcessor processor, byte[] stream, params int[] cuts)
        {
            var start = 0;
            foreach (var end in cuts.Concat(new[] { stream.Length }))
            {
                var chunk = new byte[end - start];
                Array.Copy(stream, start, chunk, 0, chunk.Length);
                processor.BytesReceived(chunk, (uint)chunk.Length);
                start = end;
            }
        }

        [Fact]
        public void Frames_split_and_joined_across_reads_are_rebuilt_and_published()
        {
            var (processor, recorder) = CreateProcessor("COM3");
            // The two leading bytes belong to no frame and must yield no event. HelloResponse(7)
            // spans bytes 2 to 17, so cut 16 falls inside its version.
            var stream = new byte[] { 0x01, 0x02 }
                .Concat(HelloResponse(7))
                .Concat(Star1CableCommand.CameraPluggedIn.GetCommandBytesToSendToCable())
                .Concat(HelloResponse(9))
                .ToArray();

            // Cut inside the first sync bytes, inside a payload, and between the last two frames.
            Feed(processor, stream, 4, 16, 21, 30);

            Assert.Equal(3, recorder.Events.Count);
            var hello = Assert.IsType<HelloResponseEvent>(recorder.Events[0]);
            Assert.Equal("COM3", hello.PortName);
            Assert.Equal(7u, hello.CableVersion);
            Assert.IsType<CameraPluggedInCableEvent>(recorder.Events[1]);
            Assert.Equal(9u, Assert.IsType<HelloResponseEvent>(recorder.Events[2]).CableVersion);
        }

        [Fact]
        public void A_frame_whose_length_is_below_its_command_is_refused_and_the_next_frame_read()
        {
            var (processor, recorder) = CreateProcessor("COM3");
            // Keeps only the 12-byte header and overwrites the big-endian value at offset 4 with
            // 2.
            var corrupt = HelloResponse(7).Take(12).ToArray();
            BigEndianUtil.WriteUInt32(corrupt, 4, 2);

            // After the throw the processor must still read the next frame from its start.
            Assert.ThrowsAny<Exception>(() => Feed(processor, corrupt));
            Feed(processor, HelloResponse(9));

            Assert.Equal(9u, Assert.IsType<HelloResponseEvent>(Assert.Single(recorder.Events)).CableVersion);
        }

        [Fact]
        public void Sdr_packets_are_checked_against_their_hash()
        {
            var (processor, recorder) = CreateProcessor("COM1");
            var payload = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();

            byte[] Packet(uint number, byte[] hash)
            {
                // 152 bytes: header, 3 at offset 12, the packet number at 16, a 32-byte hash at
                // 20, then the 100-byte payload at 52.
                var msg = new byte[12 + 40 + payload.Length];
                Star1CableMessageUtil.PopulateMessageHeader(msg, Star1CableCommand.SdrPacket);
                BigEndianUtil.WriteUInt32(msg, 12, 3);
                BigEndianUtil.WriteUInt32(msg, 16, number);
                Array.Copy(hash, 0, msg, 20, 32);
                Array.Copy(payload, 0, msg, 52, payload.Length);
                return msg;
            }

            var goodHash = SHA256.Create().ComputeHash(payload);
            // The second packet's hash doesn't match its payload. It is still published, but
            // marked invalid.
            Feed(processor, Packet(1, goodHash).Concat(Packet(2, new byte[32])).ToArray());

            var parts = recorder.Events.Cast<SdrPartReceivedEvent>().Select(e => e.Part).ToList();
            Assert.Equal(2, parts.Count);
            Assert.True(parts[0].Valid);
            Assert.Equal(payload, parts[0].Data);
            Assert.Equal(1u, parts[0].Number);
            Assert.False(parts[1].Valid);
        }

        [Fact]
        public void Outgoing_commands_are_framed_as_the_cable_reads_them()
        {
            var hello = Star1CableCommand.Hello.GetCommandBytesToSendToCable();
            var fragment = Star1CableMessageFragment.Parse(hello, 0, hello.Length);
            Assert.True(fragment.IsComplete);
            Assert.Equal(Star1CableCommand.Hello, fragment.Command);

            var settings = Star1CableMessageUtil.GetConfigurationSettingsBytesToSendToCable(50);
            var message = Star1CableMessageFragment.Parse(settings, 0, settings.Length).ToMessage();
            Assert.Equal(Star1CableCommand.ConfigurationSettings, message.Command);
            // The setting comes back as the first big-endian uint32 of the data.
            Assert.Equal(50u, BigEndianUtil.ToUInt32(message.Data, 0));

            var response = Star1CableMessageUtil.GetPacketResponseBytesToSendToCable(4, true);
            // After the 12-byte header come the packet number 4 and 1 for true, each a big-endian
            // uint32, then CR LF.
            Assert.Equal(new byte[] { 0, 0, 0, 4, 0, 0, 0, 1, 0x0d, 0x0a }, response.Skip(12).ToArray());
        }
    }
}
