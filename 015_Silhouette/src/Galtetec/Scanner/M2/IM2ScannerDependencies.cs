namespace Galtetec.Scanner.M2
{
    /// <summary>
    /// What the M2 scanner family needs from the program. When none is given, the scanner monitor
    /// leaves the M2 family out.
    /// </summary>
    public interface IM2ScannerDependencies
    {
    }
}
