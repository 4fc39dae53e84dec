namespace Silhouette.Connect.Initialization
{
    /// <summary>
    /// Moves a SQL Express client database to LocalDB when syncing was switched on.
    /// </summary>
    public interface ISqlExpressToLocalDbMigrator
    {
        SqlExpressToLocalDbMigrator.MoveDatabaseResult MoveSqlExpressDatabaseToLocalDbIfRequired();
    }
}
