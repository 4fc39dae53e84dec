/*
 * Creates the database maintenance object for either the SQL Express or the LocalDb client
 * database. Each type pairs its own connection string from MachineSettings with the clinical data
 * folder of a matching directory manager. The Current choice follows the machine's sync setting.
 */
using System;
using Silhouette.Connect.Configuration;
using Silhouette.DataAccess.Framework;

namespace Silhouette.Connect.Infrastructure.Factories
{
    public class ClientDatabaseMaintenanceFactory : IClientDatabaseMaintenanceFactory
    {
        private readonly IConnectDirectoryManagerFactory directoryManagerFactory;

        public ClientDatabaseMaintenanceFactory(IConnectDirectoryManagerFactory directoryManagerFactory)
        {
            this.directoryManagerFactory = directoryManagerFactory ?? throw new ArgumentNullException(nameof(directoryManagerFactory));
        }

        /// <summary>
        /// Example: with SyncEnabled false, Create() returns the SQL Express pair, and with
        /// SyncEnabled true it returns the LocalDb pair. The settings are read on every call, so a
        /// change to SyncEnabled affects later calls. An undefined enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public IClientDatabaseMaintenance Create(ClientDatabaseType databaseType = ClientDatabaseType.Current)
        {
            switch (databaseType)
            {
                case ClientDatabaseType.Current:
                    if (!MachineSettings.Instance.SyncEnabled)
                    {
                        return CreateSqlExpress();
                    }
                    return CreateLocalDb();
                case ClientDatabaseType.SqlExpress:
                    return CreateSqlExpress();
                case ClientDatabaseType.LocalDb:
                    return CreateLocalDb();
                default:
                    throw new ArgumentOutOfRangeException(nameof(databaseType), databaseType, null);
            }
        }

        /// <summary>
        /// SQL Express uses MachineSettings.ConnectionString and the clinical folder under the
        /// common data folder.
        /// </summary>
        private IClientDatabaseMaintenance CreateSqlExpress()
        {
            var sqlExpressDirectoryManager = directoryManagerFactory.Create(DirectoryManagerMode.CommonDataFolder);
            return new ClientDatabaseMaintenance(MachineSettings.Instance.ConnectionString, sqlExpressDirectoryManager.ClinicalDataFolder);
        }

        /// <summary>
        /// LocalDb uses MachineSettings.DatabaseConnectionString and the clinical folder under the
        /// user data folder.
        /// </summary>
        private IClientDatabaseMaintenance CreateLocalDb()
        {
            var localDbDirectoryManager = directoryManagerFactory.Create(DirectoryManagerMode.UserDataFolder);
            return new ClientDatabaseMaintenance(MachineSettings.Instance.DatabaseConnectionString, localDbDirectoryManager.ClinicalDataFolder);
        }
    }
}
