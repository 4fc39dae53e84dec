namespace Silhouette.Connect.Initialization
{
    /// <summary>
    /// The outcome of <see cref="ISanityChecks.Run"/>.
    /// </summary>
    public enum SanityCheckResult
    {
        Ok,
        WindowsUserIsNotAuthenticated,
        InvalidProgramDataDirectoryPermissions,
    }
}
