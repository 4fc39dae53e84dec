/*
 * Extension methods that decode the fixed-layout payload of a Star1CableMessage into camera info,
 * sensor info, cable details, the cable version and SDR parts. Each method checks that the message
 * is not null and that its command matches the payload being read, and throws otherwise. Fields
 * are read at fixed byte offsets. Strings are ASCII cut at the first NUL, and multi-byte numbers
 * come either from BitConverter, in machine byte order, or from BigEndianUtil, depending on the
 * field.
 */
namespace Silhouette.Scanner.Star1Cable
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Silhouette.Scanner.uEye.IDS;

    public static class MessageDataParser
    {
        /// <summary>
        /// Reads bytes 0 to 55 of a SensorInfo payload: four NUL-trimmed strings followed by two
        /// single bytes. A shorter payload makes these reads throw.
        /// </summary>
        public static global::uEye.CAMINFO GetCamInfo(this Star1CableMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.Command != Star1CableCommand.SensorInfo)
            {
                throw new InvalidOperationException($"GetCamInfo is only available for the {Star1CableCommand.SensorInfo} command");
            }

            return new global::uEye.CAMINFO
                       {
                           SerNo = ReadString(message.Data, 0, 12),
                           id = ReadString(message.Data, 12, 20),
                           Version = ReadString(message.Data, 32, 10),
                           Date = ReadString(message.Data, 42, 12),
                           Select = message.Data[54],
                           Type = message.Data[55]
                       };
        }

        /// <summary>
        /// Reads offsets 64 to 127 of the same SensorInfo payload. Each flag is true only when its
        /// 32-bit value is exactly 1, so a value of 2 reads as false.
        /// </summary>
        public static SENSORINFO GetSensorInfo(this Star1CableMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.Command != Star1CableCommand.SensorInfo)
            {
                throw new InvalidOperationException($"GetSensorInfo is only available for the {Star1CableCommand.SensorInfo} command");
            }

            return new SENSORINFO
                       {
                           SensorID = BitConverter.ToInt16(message.Data, 64),
                           strSensorName = ReadString(message.Data, 66, 32),
                           nColorMode = message.Data[98],
                           nMaxWidth = BitConverter.ToInt32(message.Data, 100),
                           nMaxHeight = BitConverter.ToInt32(message.Data, 104),
                           bMasterGain = BitConverter.ToInt32(message.Data, 108) == 1,
                           bRGain = BitConverter.ToInt32(message.Data, 112) == 1,
                           bGGain = BitConverter.ToInt32(message.Data, 116) == 1,
                           bBGain = BitConverter.ToInt32(message.Data, 120) == 1,
                           bGlobShutter = BitConverter.ToInt32(message.Data, 124) == 1
                       };
        }

        /// <summary>
        /// The version is the first four bytes of a HelloResponse payload.
        /// </summary>
        public static uint GetCableVersion(this Star1CableMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.Command != Star1CableCommand.HelloResponse)
            {
                throw new InvalidOperationException($"GetCableVersion is only available for the {Star1CableCommand.HelloResponse} command");
            }

            return BigEndianUtil.ToUInt32(message.Data, 0);
        }

        /// <summary>
        /// Reads the three strings at offsets 144 to 183 of the SensorInfo payload.
        /// </summary>
        public static Star1Details GetStarInfo(this Star1CableMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.Command != Star1CableCommand.SensorInfo)
            {
                throw new InvalidOperationException($"GetSensorInfo is only available for the {Star1CableCommand.SensorInfo} command");
            }

            return new Star1Details
                       {
                           Serial = ReadString(message.Data, 144, 20),
                           Model = ReadString(message.Data, 164, 10),
                           Revision = ReadString(message.Data, 174, 10)
                       };
        }

        /// <summary>
        /// The layout is bytes 0 to 3 for the content length, 4 to 7 for the id, 8 to 39 for a
        /// 32-byte SHA-256 digest, and the data from 40 onward. For example, a 100-byte payload
        /// yields 60 data bytes. A payload shorter than 40 bytes gives a negative length, and
        /// creating the array throws.
        /// </summary>
        public static SdrDataPart GetSdrPart(this Star1CableMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.Command != Star1CableCommand.SdrPacket)
            {
                throw new InvalidOperationException($"GetSdrPart is only available for the {Star1CableCommand.SdrPacket} command");
            }

            var contentLength = BigEndianUtil.ToUInt32(message.Data, 0);
            var id = BigEndianUtil.ToUInt32(message.Data, 4);
            
            var hash = new byte[32];
            Array.Copy(message.Data, 8, hash, 0, hash.Length);
            
            var dataLength = message.Data.Length - 40;
            var data = new byte[dataLength];
            Array.Copy(message.Data, 40, data, 0, data.Length);

            // A hash mismatch is returned as a flag on the part rather than thrown, so the caller
            // decides how to treat an invalid part.
            var hashValid = ValidateHash(hash, data);

            return new SdrDataPart(id, contentLength, data, hashValid);
        }

        private static bool ValidateHash(byte[] messageHash, byte[] data)
        {
            using (var sha256 = SHA256.Create())
            {
                var computedHash = sha256.ComputeHash(data);
                return Enumerable.SequenceEqual(computedHash, messageHash);
            }
        }

        /// <summary>
        /// For example, the bytes A, B, NUL, C, D give AB; with no NUL, the full count of
        /// characters is returned.
        /// </summary>
        private static string ReadString(byte[] data, int index, int count)
        {
            var rawString = Encoding.ASCII.GetString(data, index, count);
            var zeroIndex = rawString.IndexOf('\0');
            if (zeroIndex >= 0)
            {
                return rawString.Substring(0, zeroIndex);
            }
            return rawString;
        }
    }
}
