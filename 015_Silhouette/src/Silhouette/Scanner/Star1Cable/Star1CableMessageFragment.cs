/*
 * Parses framed cable messages from byte buffers. A frame is four sync bytes, a big-endian uint32
 * length at offset 4, a four-character ASCII command at offset 8 and the payload from offset 12,
 * and the length counts the command plus the payload. Parse takes whatever payload the buffer
 * holds. AppendData adds later bytes until RemainingData reaches zero, and only then does
 * ToMessage yield a Star1CableMessage.
 */
using System;
using System.Text;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class Star1CableMessageFragment
    {
        public static Star1CableMessageFragment Parse(byte[] data, int startIndex, int dataLength)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            // dataLength must cover the 12-byte header; the sync-byte loop below relies on this to
            // stay in range.
            if (dataLength < HeaderSize)
            {
                throw new ArgumentOutOfRangeException(nameof(dataLength), $"Data length must >= {HeaderSize}");
            }
            if (startIndex + dataLength > data.Length)
            {
                throw new ArgumentException("Invalid range specified");
            }

            for (var i = 0; i < Star1CableMessageUtil.SyncBytes.Length; i++)
            {
                if (data[startIndex + i] != Star1CableMessageUtil.SyncBytes[i])
                {
                    throw new ArgumentException("Message must start with sync bytes", nameof(data));
                }
            }

            var length = BigEndianUtil.ToUInt32(data, startIndex + LengthOffset);
            // The length must be at least 4, for the command itself, and no more than 5000.
            if (length > 5000 || length < CommandSize)
            {
                throw new Exception($"Invalid length found {length}");
            }

            var commandStr = Encoding.ASCII.GetString(data, startIndex + CommandOffset, CommandSize);
            var command = Star1CableMessageUtil.ParseCommand(commandStr);
            var commandData = Array.Empty<byte>();
            // Example: length 30 with dataLength 20 gives 8 bytes available and 26 expected. So 8
            // bytes are copied and RemainingData becomes 30-8-4=18.
            if (length > CommandSize)
            {
                var dataAvailable = dataLength - HeaderSize;
                var expected = length - CommandSize;
                long count = Math.Min(expected, dataAvailable);
                commandData = new byte[count];
                Array.Copy(data, startIndex + HeaderSize, commandData, 0, commandData.Length);
            }
            return new Star1CableMessageFragment(command, length, commandData);
        }

        private Star1CableMessageFragment(Star1CableCommand command, uint length, byte[] data)
        {
            this.Command = command;
            this.Length = length;
            this.Data = data;
            // Keeps Data no longer than Length minus the command size, so the unsigned
            // RemainingData cannot wrap below zero.
            if (this.Data.Length > this.Length - CommandSize)
            {
                throw new ArgumentException("Data exceeds expected messages size");
            }
        }

        public Star1CableCommand Command { get; }

        public uint Length { get; }

        /// <summary>
        /// Full frame size: the 4 sync bytes plus the 4-byte length field plus Length. For example,
        /// length 30 gives a 38-byte frame.
        /// </summary>
        public uint LengthIncludingHeader => this.Length + HeaderSize - LengthOffset;

        public byte[] Data { get; private set; }

        public uint RemainingData => this.Length - (uint)this.Data.Length - CommandSize;

        public bool IsComplete => this.RemainingData == 0;

        public Star1CableMessage ToMessage()
        {
            if (!this.IsComplete)
            {
                throw new InvalidOperationException("Cannot convert incomplete fragment to message");
            }
            return new Star1CableMessage(this.Command, this.Data);
        }

        public void AppendData(byte[] data, uint length)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (length > data.Length)
            {
                throw new ArgumentException("Requested length exceeds buffer length", nameof(length));
            }

            // Only the first length bytes of data are appended. Example: with 18 remaining,
            // appending 20 throws and appending 18 completes the fragment.
            if (length > this.RemainingData)
            {
                throw new ArgumentException("Appending data exceeds expected message length", nameof(length));
            }

            this.Data = ArrayUtil.Concat(this.Data, data, length);
        }

        /// <summary>
        /// Header layout: length field at offset 4, command at offset 8, command of 4 bytes,
        /// 12-byte header.
        /// </summary>
        private const int LengthOffset = 4;
        private const int CommandOffset = LengthOffset + sizeof(uint);
        private const int CommandSize = 4;
        public const int HeaderSize = CommandOffset + CommandSize;
    }
}
