namespace Silhouette.Connect.Services
{
    using System;
    using MartinCostello.SqlLocalDb;
    using Silhouette.Connect.Infrastructure.Factories;
    using Silhouette.DataAccess.Framework;
    using Silhouette.Shared.Infrastructure;
    using Silhouette.Shared.Settings;

    /// <summary>
    /// The per-user LocalDB instance used in syncing mode.
    /// </summary>
    public class LocalDbDatabaseInstanceManager : IDatabaseInstanceManager
    {
        private readonly ISqlLocalDbApi sqlLocalDbApi;
        private readonly ILocalDbSettings localDbSettings;
        private readonly IClientDatabaseMaintenanceFactory databaseMaintenanceFactory;

        public LocalDbDatabaseInstanceManager(ISqlLocalDbApi sqlLocalDbApi, ILocalDbSettings localDbSettings, IClientDatabaseMaintenanceFactory databaseMaintenanceFactory)
        {
            this.sqlLocalDbApi = sqlLocalDbApi ?? throw new ArgumentNullException(nameof(sqlLocalDbApi));
            this.localDbSettings = localDbSettings ?? throw new ArgumentNullException(nameof(localDbSettings));
            this.databaseMaintenanceFactory = databaseMaintenanceFactory ?? throw new ArgumentNullException(nameof(databaseMaintenanceFactory));
        }

        public bool EnsureSqlInstanceIsRunning()
        {
            return LocalDBMaintenance.EnsureCorrectVersionLocalDbSqlInstanceIsRunning(this.sqlLocalDbApi, this.localDbSettings);
        }

        public void StopSqlInstance()
        {
            // Errors are logged and swallowed, so callers never see a failure to stop.
            try
            {
                // Without LocalDB there is no instance to stop.
                if (this.sqlLocalDbApi.IsLocalDBInstalled())
                {
                    this.sqlLocalDbApi.StopInstance(this.localDbSettings.InstanceName);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error stopping LocalDB instance", exception);
            }
        }

        public IClientDatabaseMaintenance GetDatabaseMaintenance()
        {
            // A new maintenance object on every call.
            return this.databaseMaintenanceFactory.Create(ClientDatabaseType.LocalDb);
        }
    }
}
