using System;
using System.Drawing;
using System.Windows.Forms;
using Silhouette.Processing.ScanDataRecord;

namespace Galtetec.Scanner
{
    /// <summary>
    /// A camera the scanner monitors have found: who it is, whether it may capture, and the
    /// capture of an SDR.
    /// </summary>
    public interface ISilhouetteScanner : IDisposable
    {
        string UniqueId { get; }

        string SerialNumber { get; }

        string Revision { get; }

        CameraModel Model { get; }

        bool Enabled { get; set; }

        void Open(Control parent, Action<Bitmap> frameAvailableCallback);

        SDR CaptureSDR();

        event EventHandler TriggerPressed;

        event EventHandler ImageCaptured;
    }
}
