/*
 * Stores a JPEG image with JSON metadata of id, creation date and software version, as a marker,
 * length-prefixed JSON and the JPEG, with no hash. FromStream checks the marker, reads the
 * metadata and treats the rest of the stream as the image, and the constructor rejects bytes whose
 * JPEG size cannot be read. DrawImage decodes the stored bytes on every call, so no decoded bitmap
 * is kept and Dispose releases nothing. DeviceId is always empty, and the record can never be
 * measured.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Galtetec.Compression.SdrZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Silhouette.Processing.ImageProcessing;
using Silhouette.Processing.Utility;

namespace Silhouette.Processing.ScanDataRecord
{
    public class ScanDataRecordStructureFromMotion : IScanDataRecord
    {
        /// <summary>
        /// FromStream reads this value first and throws on a mismatch, so records of other types
        /// are not parsed with this layout.
        /// </summary>
        internal const uint FileMarker = 0x52F7D32F;

        private static readonly JsonSerializerSettings JsonSerializerSettings =
            new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        private readonly byte[] imageData;
        private readonly ScanDataRecordStructureFromMotionMetaData metaData;

        public ScanDataRecordStructureFromMotion(ScanDataRecordStructureFromMotionMetaData metaData, byte[] jpegData)
        {
            this.metaData = metaData ?? throw new ArgumentNullException(nameof(metaData));
            imageData = jpegData ?? throw new ArgumentNullException(nameof(jpegData));
            // The JPEG header is parsed once to fix Resolution. Data that fails the parse throws
            // ArgumentException, both here and when it comes from FromStream.
            if (ImageUtilities.TryGetJpegSize(jpegData, out var resolution))
            {
                Resolution = resolution;
            }
            else
            {
                throw new ArgumentException("Invalid jpeg data provided");
            }
        }

        /// <summary>
        /// Does nothing, is here to match the call made by the plus application
        /// </summary>
        public void Dispose()
        {
            // nothing to dispose yet
        }

        public Guid Id => metaData.Id;

        public DateTime CreationDate => metaData.CreationDate;

        public string CreatedBySoftwareVersion => metaData.SoftwareVersion;

        public string DeviceId => string.Empty;

        public Size Resolution { get; }

        public bool CanBeMeasured => false;

        public void ToStream(Stream outputStream)
        {
            var metaDataBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(metaData, JsonSerializerSettings));
            // Disposing the writer leaves the caller's stream open. Example layout: with 80 bytes
            // of metadata the JPEG starts at offset 4 + 4 + 80 = 88.
            using (var binaryWriter = new BinaryWriter(outputStream, Encoding.UTF8, true))
            {
                // Write SDR file marker (4 bytes)
                binaryWriter.Write(FileMarker);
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
            var desiredSize = DimensionUtility.ValidateRequestedSize(drawOption.Width, drawOption.Height, Resolution);

            var imageStream = new MemoryStream(imageData);
            // The decoding stream must stay open for the bitmap's lifetime, so it is attached to
            // the bitmap through Tag.
            var image = new Bitmap(imageStream) { Tag = imageStream };

            // At the stored size, the bitmap goes to the caller along with ownership of its
            // stream. At any other size, both are disposed after Resize produces the result.
            if (desiredSize == Resolution)
            {
                return image;
            }

            using (imageStream)
            using (image)
            {
                return image.Resize(desiredSize);
            }
        }

        internal static ScanDataRecordStructureFromMotion FromStream(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException(nameof(inputStream));
            }

            using (var binaryReader = new BinaryReader(inputStream, Encoding.UTF8, true))
            {
                // Read SDR file marker (4 bytes)
                var marker = binaryReader.ReadUInt32();
                if (marker != FileMarker)
                {
                    throw new BadReadException("Not a valid sdr");
                }
                // Read metadata
                // Read length of next byte block - metadata (4 bytes)
                var metaDataByteCount = binaryReader.ReadInt32();
                // Read metadata
                var metaDataBytes = binaryReader.ReadBytes(metaDataByteCount);
                // Read raw jpeg data
                var streamLength = inputStream.Length - inputStream.Position;
                // All bytes after the metadata form the JPEG. This needs a seekable stream for
                // Length and Position and throws if the rest is longer than one array can hold.
                if (streamLength > int.MaxValue)
                {
                    throw new InvalidOperationException("SDR Stream is too large to process");
                }

                var imageDataBytes = binaryReader.ReadBytes((int)streamLength);
                // The JSON is parsed without any hash check, so damaged bytes are caught only by
                // the parser or by the JPEG check in the constructor.
                var metaData = JsonConvert.DeserializeObject<ScanDataRecordStructureFromMotionMetaData>(Encoding.UTF8.GetString(metaDataBytes), JsonSerializerSettings);

                return new ScanDataRecordStructureFromMotion(metaData, imageDataBytes);
            }
        }
    }
}
