namespace Galtetec.Scanner
{
    /// <summary>
    /// Receives the scanners that a child monitor finds and loses.
    /// </summary>
    public interface IScannerMonitorHost
    {
        void ScannerInserted(ISilhouetteScanner scanner);

        void ScannerRemoved(ISilhouetteScanner scanner);
    }
}
