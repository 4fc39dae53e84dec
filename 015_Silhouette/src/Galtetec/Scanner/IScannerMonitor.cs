using System;

namespace Galtetec.Scanner
{
    /// <summary>
    /// Watches one family of camera hardware and reports its scanners to the host.
    /// </summary>
    public interface IScannerMonitor : IDisposable
    {
        ISilhouetteScanner[] Scanners { get; }

        bool CalibratingCamera { get; set; }

        ISilhouetteScanner GetScanner(string id);
    }
}
