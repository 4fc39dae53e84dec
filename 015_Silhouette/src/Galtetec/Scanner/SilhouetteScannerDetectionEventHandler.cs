namespace Galtetec.Scanner
{
    /// <summary>
    /// The sender is the concrete SilhouetteScannerMonitor, not an interface or object.
    /// </summary>
    public delegate void SilhouetteScannerDetectionEventHandler(SilhouetteScannerMonitor sender, ISilhouetteScanner scanner);
}
