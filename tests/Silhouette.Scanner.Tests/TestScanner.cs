using System;
using System.Drawing;
using System.Windows.Forms;
using Galtetec.Scanner;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Scanner.Tests
{
    /// <summary>A scanner that is only its identity.</summary>
    internal sealed class TestScanner : ISilhouetteScanner
    {
        public TestScanner(string serialNumber, CameraModel model, string revision)
        {
            SerialNumber = serialNumber;
            Model = model;
            Revision = revision;
        }

        /// <summary>
        /// The id is derived from the serial; serial "123" gives "uEye-123".
        /// </summary>
        public string UniqueId => "uEye-" + SerialNumber;
        public string SerialNumber { get; }
        public string Revision { get; }
        public CameraModel Model { get; }
        public bool Enabled { get; set; }
        /// <summary>
        /// By default a capture yields null; tests replace this to supply a record.
        /// </summary>
        public Func<SDR> Capture { get; set; } = () => null;
        public void Open(Control parent, Action<Bitmap> frameAvailableCallback) { }
        public SDR CaptureSDR() => Capture();
        public event EventHandler TriggerPressed;
        public event EventHandler ImageCaptured;
        /// <summary>
        /// Only TriggerPressed is ever raised here; ImageCaptured never is.
        /// </summary>
        public void PressTrigger() => TriggerPressed?.Invoke(this, EventArgs.Empty);
        public void Dispose() { }
    }
}
