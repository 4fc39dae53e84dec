using System;
using System.Drawing;
using System.IO;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Scan Data Record façade interface.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IScanDataRecord : IDisposable
    {
        /// <summary>
        /// Gets the id of the SDR.
        /// </summary>
        /// <value>
        /// The id of the SDR.
        /// </value>
        Guid Id { get; }

        /// <summary>
        /// Gets the creation date.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        DateTime CreationDate { get; }

        /// <summary>
        /// Gets the version of the software that created this SDR.
        /// </summary>
        /// <value>
        /// The version of the software that created this SDR.
        /// </value>
        string CreatedBySoftwareVersion { get; }

        /// <summary>
        /// Gets the device id of the device that created this SDR.
        /// </summary>
        /// <value>
        /// The device id.
        /// </value>
        string DeviceId { get; }

        /// <summary>
        /// Gets the size of the image that represents the scan.
        /// </summary>
        /// <value>
        /// The size of the image that represents the scan.
        /// </value>
        Size Resolution { get; }

        /// <summary>
        /// Can this SDR file be measured
        /// </summary>
        bool CanBeMeasured { get; }

        /// <summary>
        /// Draws an image of the scan data record
        /// </summary>
        /// <returns></returns>
        Bitmap DrawImage(SdrDrawOption drawOption);

        /// <summary>
        /// Saves to stream what was read from stream
        /// </summary>
        /// <param name="outputStream"></param>
        void ToStream(Stream outputStream);
    }

    /// <summary>
    /// Scan Data Record specific to Silhouette Lite+.
    /// </summary>
    public interface IScanDataRecordLite : IScanDataRecord
    {
        /// <summary>
        /// Gets the sensor status.
        /// </summary>
        /// <value>
        /// The sensor status.
        /// </value>
        SilhouetteLitePlusSensorStatus SensorStatus { get; }

        /// <summary>
        /// Application related information
        /// </summary>
        ScanDataRecordLiteAppInformation AppInformation { get; }

        /// <summary>
        /// Device related information
        /// </summary>
        ScanDataRecordLiteDeviceInformation DeviceInformation { get; }

        /// <summary>
        /// Camera related information
        /// </summary>
        ScanDataRecordLiteCameraInformation CameraInformation { get; }

        /// <summary>
        /// Laser Positional Sensor related information
        /// </summary>
        ScanDataRecordLiteSensorInformation SensorInformation { get; }
    }
}
