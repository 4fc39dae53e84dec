/*
 * Stores a JPEG image with a small JSON metadata block and reads and writes both as one binary
 * record protected by an HMAC-SHA256 over the metadata and image bytes. ToStream serializes the
 * metadata, hashes it together with the JPEG, and writes the marker, the hash, the length-prefixed
 * metadata and then the JPEG. FromStream reads the same layout back, checks the hash before it
 * parses the JSON, and passes the result through the constructor, which rejects bytes whose JPEG
 * size cannot be read. DrawImage decodes the stored bytes on every call, so no decoded bitmap is
 * kept between calls and Dispose has nothing to release.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Galtetec.Compression.SdrZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Silhouette.Processing.ImageProcessing;
using Silhouette.Processing.Utility;

namespace Silhouette.Processing.ScanDataRecord
{
    public sealed class ScanDataRecordImage : IScanDataRecord
    {
        /// <summary>
        /// FromStream reads this value first and rejects a stream that starts with any other value,
        /// so records with another layout are never parsed with this one.
        /// </summary>
        internal const uint FileMarker = 0x51F7D32F;
        /// <summary>
        /// This is the size of an HMAC-SHA256 output. FromStream reads exactly this many bytes
        /// after the marker because CreateContentHash produces a 32-byte value.
        /// </summary>
        private const int Sha256HashByteCount = 32;

        /// <summary>
        /// ToStream and FromStream share these settings, so JSON property names are written in
        /// camelCase and the same names are matched when reading.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings =
            new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        /// <summary>
        /// This is the key for the content hash. A record written with one key fails the check in
        /// FromStream under any other key.
        /// </summary>
        private static readonly byte[] HmacKey = Encoding.ASCII.GetBytes("HMAC_KEY_PLACEHOLDER");

        private readonly byte[] imageData;
        private readonly ScanDataRecordImageMetaData metaData;

        public ScanDataRecordImage(ScanDataRecordImageMetaData metaData, byte[] imageData)
        {
            this.metaData = metaData ?? throw new ArgumentNullException(nameof(metaData));
            this.imageData = imageData ?? throw new ArgumentNullException(nameof(imageData));

            // The resolution is read from the JPEG header once, here. Data that fails that parse
            // never becomes a record, and this includes data coming from FromStream.
            if (ImageUtilities.TryGetJpegSize(imageData, out var resolution))
            {
                Resolution = resolution;
            }
            else
            {
                throw new ArgumentException("Invalid jpeg data provided");
            }
        }

        public void Dispose()
        {
            // nothing to dispose yet
        }

        public Guid Id => metaData.Id;

        public DateTime CreationDate => metaData.CreationDate;

        public string CreatedBySoftwareVersion => metaData.SoftwareVersion;

        public string DeviceId => metaData.DeviceId;

        public Size Resolution { get; }

        public bool CanBeMeasured => false;

        public void ToStream(Stream outputStream)
        {
            var metaDataBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(metaData, JsonSerializerSettings));
            var contentHash = CreateContentHash(metaDataBytes, imageData);
            // Because leaveOpen is true, disposing the writer flushes it but leaves the caller's
            // stream open. The hash is built from the same metadata array that is written below.
            // For example, with 120 bytes of metadata the JPEG starts at offset 4 + 32 + 4 + 120 =
            // 160 and runs to the end of the stream.
            using (var binaryWriter = new BinaryWriter(outputStream, Encoding.UTF8, true))
            {
                // Write SDR file marker (4 bytes)
                binaryWriter.Write(FileMarker);
                // Write hash (32 bytes)
                binaryWriter.Write(contentHash);
                // Write metadata
                // Write length of next byte block - metadata (4 bytes)
                binaryWriter.Write(metaDataBytes.Length);
                // Write metadata (all but image data)
                binaryWriter.Write(metaDataBytes);
                // Write raw jpeg data
                binaryWriter.Write(imageData);
            }
        }

        public Bitmap DrawImage(SdrDrawOption drawOption)
        {
            // ValidateRequestedSize turns the requested width and height into the size to return,
            // checked against Resolution.
            var desiredSize = DimensionUtility.ValidateRequestedSize(drawOption.Width, drawOption.Height, Resolution);

            var imageStream = new MemoryStream(imageData);
            // A bitmap decoded from a stream needs that stream open for as long as the bitmap
            // lives, so the stream is kept in Tag and travels with the bitmap.
            var image = new Bitmap(imageStream) { Tag = imageStream };

            // At the stored size, the decoded bitmap is returned as it is, and the caller owns
            // both the bitmap and its stream.
            if (desiredSize == Resolution)
            {
                return image;
            }

            // Otherwise the full-size bitmap and its stream are disposed once Resize has returned
            // its result.
            using (imageStream)
            using (image)
            {
                return image.Resize(desiredSize);
            }
        }

        internal static ScanDataRecordImage FromStream(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException(nameof(inputStream));
            }

            // leaveOpen keeps the caller's stream usable after the reader is disposed. If the
            // stream ends inside a fixed-size field, an EndOfStreamException is thrown.
            using (var binaryReader = new BinaryReader(inputStream, Encoding.UTF8, true))
            {
                // Read SDR file marker (4 bytes)
                var marker = binaryReader.ReadUInt32();
                if (marker != FileMarker)
                {
                    throw new BadReadException("Not a valid sdr");
                }

                // Read hash (32 bytes)
                var storedHash = binaryReader.ReadBytes(Sha256HashByteCount);

                // Read metadata
                // Read length of next byte block - metadata (4 bytes)
                var metaDataByteCount = binaryReader.ReadInt32();
                // Read metadata
                var metaDataBytes = binaryReader.ReadBytes(metaDataByteCount);

                // Read raw jpeg data
                var streamLength = inputStream.Length - inputStream.Position;
                // All remaining bytes are treated as JPEG data. Reading Length and Position needs
                // a seekable stream, and more than int.MaxValue bytes cannot fit in one array.
                if (streamLength > int.MaxValue)
                {
                    throw new InvalidOperationException("SDR Stream is too large to process");
                }

                var imageDataBytes = binaryReader.ReadBytes((int)streamLength);

                // The hash is checked before the JSON is parsed, so changed or truncated metadata
                // or image bytes are reported as corrupt instead of being parsed.
                var computedHash = CreateContentHash(metaDataBytes, imageDataBytes);
                if (!storedHash.SequenceEqual(computedHash))
                {
                    throw new BadReadException("SDR file is corrupt");
                }

                var metaData = JsonConvert.DeserializeObject<ScanDataRecordImageMetaData>(Encoding.UTF8.GetString(metaDataBytes), JsonSerializerSettings);

                // The constructor still checks the JPEG and throws ArgumentException if its size
                // cannot be read.
                return new ScanDataRecordImage(metaData, imageDataBytes);
            }
        }

        /// <summary>
        /// Feeds the metadata and then the image into one HMAC, which gives the same result as
        /// hashing the two arrays joined together. ToStream and FromStream must pass them in this
        /// same order.
        /// </summary>
        private static byte[] CreateContentHash(byte[] metaData, byte[] imageData)
        {
            using (var hmac = new HMACSHA256(HmacKey))
            {
                // The output arguments are null because only the running hash is needed, not a
                // copy of the input.
                hmac.TransformBlock(metaData, 0, metaData.Length, null, 0);
                hmac.TransformFinalBlock(imageData, 0, imageData.Length);
                return hmac.Hash;
            }
        }
    }
}
