/*
 * Holds a decoded bitmap, its JPEG bytes, and the app, device, camera and sensor information of
 * one capture, and stores them as a marker, length-prefixed JSON and JPEG bytes. The JSON is the
 * record object itself: ToStream serializes it, and GetSdr recreates it through the private
 * constructor and then attaches the image read from the rest of the stream. Unlike the other
 * record types, it keeps the decoded bitmap in memory for its whole lifetime, so DrawImage scales
 * from that bitmap and Dispose releases it. Whether a record can be measured depends only on its
 * sensor status.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Galtetec.Compression.SdrZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Silhouette.Processing.Utility;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Scan data record which is identical to SDR V1 in memory, but is a lot simpler on disk,
    /// because there was no need to handle a changing data format over time
    /// It is supported for measuring, which SDR V1 on the device are not any more.
    /// </summary>
    public sealed class ScanDataRecordLite : IScanDataRecordLite
    {
        /// <summary>
        /// GetSdr checks this value first and rejects any stream that starts with another value.
        /// </summary>
        internal const uint FileMarker = 0x50F7D32F;

        /// <summary>
        /// The public constructors set this field, or GetSdr sets it after JSON construction. The
        /// private constructor leaves both this field and image null.
        /// </summary>
        private byte[] imageData;
        private Bitmap image;

        /// <summary>
        /// These settings are used for both writing and reading, so property names round-trip in
        /// camelCase.
        /// </summary>
        internal static readonly JsonSerializerSettings JsonSerializerSettings =
            new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        /// <summary>
        /// When reading, Json.NET uses this private constructor and matches JSON property names to
        /// parameter names. Every way of creating a record passes through it, so the null checks
        /// also apply to records read from a stream.
        /// </summary>
        [JsonConstructor]
        private ScanDataRecordLite(Guid id, DateTime creationDate, SilhouetteLitePlusSensorStatus sensorStatus, ScanDataRecordLiteAppInformation appInformation,
                ScanDataRecordLiteDeviceInformation deviceInformation, ScanDataRecordLiteCameraInformation cameraInformation,
            ScanDataRecordLiteSensorInformation sensorInformation)
        {
            Id = id;
            CreationDate = creationDate;
            SensorStatus = sensorStatus;
            AppInformation = appInformation ?? throw new ArgumentNullException(nameof(appInformation));
            DeviceInformation = deviceInformation ?? throw new ArgumentNullException(nameof(deviceInformation));
            CameraInformation = cameraInformation ?? throw new ArgumentNullException(nameof(cameraInformation));
            SensorInformation = sensorInformation;

            // Sensor information may be missing only when the status is NotPresent. Any other
            // status without sensor information throws.
            if (sensorInformation == null && SensorStatus != SilhouetteLitePlusSensorStatus.NotPresent)
            {
                throw new ArgumentNullException(nameof(sensorStatus));
            }
        }

        public ScanDataRecordLite(Guid id, DateTime creationDate, SilhouetteLitePlusSensorStatus sensorStatus,
                ScanDataRecordLiteAppInformation appInformation, ScanDataRecordLiteDeviceInformation deviceInformation,
                ScanDataRecordLiteCameraInformation cameraInformation, ScanDataRecordLiteSensorInformation sensorInformation,
                byte[] imageData)
            : this(id, creationDate, sensorStatus, appInformation, deviceInformation, cameraInformation, sensorInformation)
        {
            this.imageData = imageData ?? throw new ArgumentNullException(nameof(imageData));

            // The stream is not disposed, because the bitmap decoded from it needs it for as long
            // as the bitmap lives.
            var ms = new MemoryStream(this.imageData);
            image = new Bitmap(ms);
        }

        public ScanDataRecordLite(Guid id, DateTime creationDate, SilhouetteLitePlusSensorStatus sensorStatus,
                ScanDataRecordLiteAppInformation appInformation, ScanDataRecordLiteDeviceInformation deviceInformation,
                ScanDataRecordLiteCameraInformation cameraInformation, ScanDataRecordLiteSensorInformation sensorInformation,
                Bitmap image)
            : this(id, creationDate, sensorStatus, appInformation, deviceInformation, cameraInformation, sensorInformation)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            // The bitmap is copied, so the caller may dispose its own. imageData is then a new
            // JPEG encoding of that copy, and the bitmap kept in memory is the copy itself, not a
            // decode of those bytes.
            this.image = new Bitmap(image);
            using (var ms = new MemoryStream())
            {
                this.image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                imageData = ms.ToArray();
            }
        }

        public Guid Id { get; }
        
        public DateTime CreationDate { get; }
        
        public SilhouetteLitePlusSensorStatus SensorStatus { get; }
        
        /// <summary>
        /// A null software version is turned into an empty string.
        /// </summary>
        public string CreatedBySoftwareVersion => AppInformation.SoftwareVersion ?? string.Empty;
        
        public string DeviceId => AppInformation.UniqueId;

        /// <summary>
        /// Only the Ok status allows measuring. NotPresent and every other status do not.
        /// </summary>
        public bool CanBeMeasured => SensorStatus == SilhouetteLitePlusSensorStatus.Ok;

        /// <summary>
        /// image is null only between JSON construction and the moment GetSdr assigns it. During
        /// that window the size is reported as 0 by 0.
        /// </summary>
        public Size Resolution => image?.Size ?? new Size(0, 0);

        public ScanDataRecordLiteAppInformation AppInformation { get; }

        public ScanDataRecordLiteDeviceInformation DeviceInformation { get; }

        public ScanDataRecordLiteCameraInformation CameraInformation { get; }

        public ScanDataRecordLiteSensorInformation SensorInformation { get; }

        public void ToStream(Stream outputStream)
        {
            // Serializes the public properties of this record. Computed ones such as CanBeMeasured
            // and Resolution are written too, but the constructor takes none of them, so they are
            // derived again when reading. The private image fields are not part of the JSON.
            var metaDataBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this, JsonSerializerSettings));
            // leaveOpen keeps the caller's stream open. The metadata length is written as a uint
            // of four bytes, and GetSdr reads it back as an Int32.
            using (var binaryWriter = new BinaryWriter(outputStream, Encoding.UTF8, true))
            {
                // Write SDR file marker (4 bytes)
                binaryWriter.Write(ScanDataRecordLite.FileMarker);
                // Write metadata
                // Write length of next byte block - metadata (4 bytes)
                binaryWriter.Write((uint)metaDataBytes.Length);
                binaryWriter.Write(metaDataBytes);
                // Write raw jpeg data
                binaryWriter.Write(imageData);
            }
        }

        public Bitmap DrawImage(SdrDrawOption drawOption)
        {
            var desiredSize = DimensionUtility.ValidateRequestedSize(drawOption.Width, drawOption.Height, Resolution);

            // Always returns a new bitmap scaled from the kept one, even at the stored size, so
            // the caller owns it and must dispose it.
            return new Bitmap(image, desiredSize);
        }

        public void Dispose()
        {
            // Releases the kept bitmap. DrawImage scales from that bitmap, so Dispose belongs
            // after the last draw.
            image?.Dispose();
        }

        internal static IScanDataRecord GetSdr(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException(nameof(inputStream));
            }

            ScanDataRecordLite scanDataRecordLite;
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

                var result = Encoding.UTF8.GetString(metaDataBytes);

                // Deserializing runs the private constructor. Missing app, device or camera
                // information, or a sensor status without sensor information, throws here, before
                // any image bytes are read.
                scanDataRecordLite = JsonConvert.DeserializeObject<ScanDataRecordLite>(result, JsonSerializerSettings);

                // Everything after the metadata is taken as JPEG data, with no length field.
                // CopyTo does not need a seekable input stream.
                var ms = new MemoryStream();
                inputStream.CopyTo(ms);
                scanDataRecordLite.imageData = ms.ToArray();
                // CopyTo leaves the position at the end, so it is rewound before decoding, and the
                // stream stays undisposed for the bitmap's lifetime.
                ms.Position = 0;
                scanDataRecordLite.image = new Bitmap(ms);
            }

            return scanDataRecordLite;
        }

    }
}
