namespace Silhouette.Connect.Infrastructure.Factories
{
    /// <summary>
    /// Which client database a maintenance object is made for.
    /// </summary>
    public enum ClientDatabaseType
    {
        /// <summary>LocalDB when sync is enabled, else SQL Express.</summary>
        Current,
        SqlExpress,
        LocalDb,
    }
}
