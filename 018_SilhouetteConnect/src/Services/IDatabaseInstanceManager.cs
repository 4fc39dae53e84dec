namespace Silhouette.Connect.Services
{
    using Silhouette.DataAccess.Framework;

    /// <summary>
    /// Starts and stops the SQL Server instance that holds the client database.
    /// </summary>
    public interface IDatabaseInstanceManager
    {
        /// <summary>
        /// Returns false when the instance cannot be made ready.
        /// </summary>
        bool EnsureSqlInstanceIsRunning();

        void StopSqlInstance();

        IClientDatabaseMaintenance GetDatabaseMaintenance();
    }
}
