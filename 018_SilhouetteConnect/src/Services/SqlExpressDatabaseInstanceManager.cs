namespace Silhouette.Connect.Services
{
    using System;
    using Silhouette.Connect.Infrastructure.Factories;
    using Silhouette.DataAccess.Framework;

    /// <summary>
    /// The machine-wide SQL Express instance used in standalone mode. It runs as a service shared by every user, so
    /// it is only checked, never started or stopped here.
    /// </summary>
    public class SqlExpressDatabaseInstanceManager : IDatabaseInstanceManager
    {
        private readonly IClientDatabaseMaintenanceFactory databaseMaintenanceFactory;

        public SqlExpressDatabaseInstanceManager(IClientDatabaseMaintenanceFactory databaseMaintenanceFactory)
        {
            this.databaseMaintenanceFactory = databaseMaintenanceFactory ?? throw new ArgumentNullException(nameof(databaseMaintenanceFactory));
        }

        public bool EnsureSqlInstanceIsRunning()
        {
            return this.GetDatabaseMaintenance().SqlInstanceIsConnectable();
        }

        public void StopSqlInstance()
        {
        }

        public IClientDatabaseMaintenance GetDatabaseMaintenance()
        {
            return this.databaseMaintenanceFactory.Create(ClientDatabaseType.SqlExpress);
        }
    }
}
