namespace Silhouette.Connect.Initialization
{
    /// <summary>
    /// Checks the Windows user and the rights on the program data folders before start-up.
    /// </summary>
    public interface ISanityChecks
    {
        SanityCheckResult Run();
    }
}
