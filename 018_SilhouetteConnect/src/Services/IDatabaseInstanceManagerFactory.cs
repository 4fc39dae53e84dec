namespace Silhouette.Connect.Services
{
    /// <summary>
    /// Windsor typed factory: Resolve gives the manager that DatabaseInstanceManagerSelector picks for the current
    /// mode, ResolveAll every registered manager.
    /// </summary>
    public interface IDatabaseInstanceManagerFactory
    {
        IDatabaseInstanceManager Resolve();

        IDatabaseInstanceManager[] ResolveAll();
    }
}
