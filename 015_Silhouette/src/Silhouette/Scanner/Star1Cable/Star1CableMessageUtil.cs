/*
 * Builds and decodes the pieces of the cable framing: the sync bytes, a two-way mapping between
 * four-character ASCII command codes and Star1CableCommand values, and builders for outgoing
 * frames. Each builder allocates a fixed-size buffer and calls PopulateMessageHeader. That method
 * writes the sync bytes, a length equal to the buffer size minus 8, and the command code; builders
 * then add any payload from offset 12.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Silhouette.Scanner.Star1Cable
{
    public static class Star1CableMessageUtil
    {
        public static readonly byte[] SyncBytes = { 0xaa, 0x55, 0xaa, 0x55 };

        private static readonly Dictionary<string, Star1CableCommand> Commands = new Dictionary<string, Star1CableCommand>
        {
            { "UPLG", Star1CableCommand.CameraUnplugged },
            { "PLUG", Star1CableCommand.CameraPluggedIn },
            { "PRES", Star1CableCommand.TriggerPressed },
            { "SSDR", Star1CableCommand.SdrPacket },
            { "HELO", Star1CableCommand.Hello },
            { "HERE", Star1CableCommand.HelloResponse },
            { "ENBL", Star1CableCommand.EnableCamera },
            { "DSAB", Star1CableCommand.DisableCamera },
            { "UEYE", Star1CableCommand.SensorInfo },
            { "PKET", Star1CableCommand.SdrPaketResponse},
            { "CSET", Star1CableCommand.ConfigurationSettings}
        };

        /// <summary>
        /// Reverse lookup built once from Commands, so a code added there can be both parsed and
        /// sent. Each command value must appear only once, or ToDictionary throws on a duplicate
        /// key.
        /// </summary>
        private static readonly Dictionary<Star1CableCommand, byte[]> CommandStrings = Commands.ToDictionary(a => a.Value, a => Encoding.ASCII.GetBytes(a.Key));

        public static Star1CableCommand ParseCommand(string commandString)
        {
            // A null or unrecognised code yields Unknown instead of throwing.
            if (commandString != null && Commands.TryGetValue(commandString, out var cmd))
            {
                return cmd;
            }
            return Star1CableCommand.Unknown;
        }

        public static byte[] GetCommandBytesToSendToCable(this Star1CableCommand command)
        {
            // A header-only frame: its length field is written as 4, covering the command alone.
            var msg = new byte[12];
            PopulateMessageHeader(msg, command);
            return msg;
        }

        public static byte[] GetConfigurationSettingsBytesToSendToCable(uint powerFrequency)
        {
            // 16 bytes gives a length of 8: the command plus one uint32 value at offset 12.
            var msg = new byte[16];
            PopulateMessageHeader(msg, Star1CableCommand.ConfigurationSettings);
            BigEndianUtil.WriteUInt32(msg, 12, powerFrequency);
            return msg;
        }

        public static byte[] GetPacketResponseBytesToSendToCable(uint packetNumber, bool valid)
        {
            // 22 bytes gives a length of 14: the command, the packet number at 12, the flags at 16
            // and CR LF at 20.
            var msg = new byte[22];
            PopulateMessageHeader(msg, Star1CableCommand.SdrPaketResponse);
            BigEndianUtil.WriteUInt32(msg, 12, packetNumber);
            const uint techTrigger = 0;
            // Bit 0 is set for a valid packet and clear otherwise; the other flag bits stay 0.
            BigEndianUtil.WriteUInt32(msg, 16, valid ? techTrigger | 1 : techTrigger);
            msg[20] = 0xd;
            msg[21] = 0xa;
            return msg;
        }

        public static void PopulateMessageHeader(byte[] msg, Star1CableCommand command)
        {
            if (msg == null)
            {
                throw new ArgumentNullException(nameof(msg));
            }

            var commandBytes = command.GetStar1CableCommandBytes();
            Array.Copy(SyncBytes, msg, SyncBytes.Length);

            int lengthAdjust = 8;

            // The 8 bytes left out are the sync bytes and the length field itself. msg must be at
            // least 12 bytes to hold the command.
            var length = msg.Length - lengthAdjust;
            BigEndianUtil.WriteUInt32(msg, 4, (uint)length);
            Array.Copy(commandBytes, 0, msg, 8, commandBytes.Length);
        }

        private static byte[] GetStar1CableCommandBytes(this Star1CableCommand command)
        {
            if (CommandStrings.TryGetValue(command, out var commandBytes))
            {
                return commandBytes;
            }
            // Unknown, or any value missing from the map, throws, so it cannot be sent.
            throw new Exception($"Unknown Command {command}");
        }
    }
}
