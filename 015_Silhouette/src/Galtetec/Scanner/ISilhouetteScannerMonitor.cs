using System;

namespace Galtetec.Scanner
{
    public interface ISilhouetteScannerMonitor : IDisposable
    {
        bool Enabled { get; set; }

        bool CalibratingCamera { get; set; }

        ISilhouetteScanner[] Scanners { get; }

        /// <summary>
        /// Both events pass the concrete SilhouetteScannerMonitor as sender, as the delegate
        /// requires.
        /// </summary>
        event SilhouetteScannerDetectionEventHandler DeviceInserted;

        event SilhouetteScannerDetectionEventHandler DeviceRemoved;
    }
}
