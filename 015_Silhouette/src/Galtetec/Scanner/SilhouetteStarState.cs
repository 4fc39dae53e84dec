namespace Galtetec.Scanner
{
    /// <summary>
    /// Disconnected is the zero value, so a default SilhouetteStarState is Disconnected.
    /// </summary>
    public enum SilhouetteStarState
    {
        Disconnected,
        Connected,
        Activated,
        Capture
    }
}
