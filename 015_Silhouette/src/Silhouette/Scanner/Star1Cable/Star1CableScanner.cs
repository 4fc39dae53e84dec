/*
 * Describes a camera reached through the cable as an ISilhouetteScanner, holding only the serial
 * number, revision and model given at construction. Identity members are derived from these three
 * values. Capture, preview, calibration writing and several status members throw
 * NotSupportedException, so SDRs for this scanner arrive only through cable trigger and part
 * events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galtetec.Scanner;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;
using Color = System.Drawing.Color;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class Star1CableScanner : ISilhouetteScanner
    {
        public Star1CableScanner(string serialNumber, string revision, CameraModel cameraModel)
        {
            this.SerialNumber = serialNumber;
            this.Revision = revision;
            this.Model = cameraModel;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release; Close is likewise empty.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Example: serial "1234" gives "uEye-1234".
        /// </summary>
        public string UniqueId => $"uEye-{this.SerialNumber}";

        public string SerialNumber { get; }

        public string ModelDescription => ScannerInfo.CameraModelToString(this.Model);

        public string Revision { get; }

        public CameraModel Model { get; }

        /// <summary>
        /// Example: a model whose enum value is 7, with revision "B", gives "7.B".
        /// </summary>
        public string ModelNo => $"{(int)this.Model}.{this.Revision}";

        /// <summary>
        /// DriverVersion, Present and Connected throw when read, so callers must not query them on
        /// this scanner type.
        /// </summary>
        public Version DriverVersion => throw new NotSupportedException();

        public int Priority => 1;

        public bool Present => throw new NotSupportedException();

        public bool Connected => throw new NotSupportedException();

        public bool HasPreviewVideo => false;

        public bool AllowCaptureByClickingOnScreen => false;

        public bool Activated { get; }

        public CalibrationRecord Calibration { get; }

        public void WriteCalibrationToCamera(CalibrationRecord calibration)
        {
            throw new NotSupportedException("Cannot write calibration to camera connected to PI cable.");
        }

        public bool Enabled { get; set; }

        public string InternalCameraSerialNumber { get; }

        public string InternalCameraModelNumber => this.Model.ToString();

        public string InternalCameraRevisionNumber { get; }

        public void Open(Control parent, Action<Bitmap> frameAvailableCallback)
        {
            throw new NotSupportedException("V3 not supported");
        }

        public void Close()
        {
        }

        public SDR CaptureSDR()
        {
            throw new NotSupportedException("Ony camera trigger is supported for capturing an SDR.");
        }

        public event EventHandler ActivatedChanged;

        public event EventHandler TriggerPressed;

        public event EventHandler ImageCaptured;
    }
}
