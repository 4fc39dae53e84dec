namespace Silhouette.Connect.Initialization
{
    using Silhouette.DataAccess.Framework;

    /// <summary>
    /// Makes the client database ready: instance, creation or restore, upgrade and data access.
    /// </summary>
    public interface IDatabaseInitialization
    {
        DatabaseInitializationResult Run(out MissingUpgradePrecondition missingUpgradePrecondition);
    }
}
