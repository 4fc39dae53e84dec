namespace Silhouette.Connect.Infrastructure
{
    /// <summary>
    /// Whether this process may run, as found by <see cref="SingleApplicationInstanceVerifier"/>.
    /// </summary>
    public enum SingleApplicationInstanceState
    {
        OnlyInstance,
        CurrentUserIsRunningSilhouetteConnect,
        AnotherUserIsRunningSilhouetteConnect,
    }
}
