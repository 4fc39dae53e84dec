namespace Galtetec.Scanner
{
    /// <summary>
    /// A scanner driven through the uEye driver, which keeps the driver's camera handle.
    /// </summary>
    public interface IuEyeScanner : ISilhouetteScanner
    {
        int Handle { get; }
    }
}
