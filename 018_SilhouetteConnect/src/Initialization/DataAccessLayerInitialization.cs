/*
 * Initialises the client data-access layer, whose state is held by the static DatabaseInitialiser.
 * If it is already initialised, the call returns early. Otherwise the current client database must
 * report Online. Then the initialiser runs with the connection string, the data folders and the
 * sync flag, a database-instance retriever is installed, and a query is run against it.
 */
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using System;

namespace Silhouette.Connect.Initialization
{
    public partial class DataAccessLayerInitialization : IDataAccessLayerInitialization
    {
        private readonly IClientDatabaseMaintenanceFactory databaseMaintenanceFactory;

        public DataAccessLayerInitialization(IClientDatabaseMaintenanceFactory databaseMaintenance)
        {
            this.databaseMaintenanceFactory = databaseMaintenance ?? throw new ArgumentNullException(nameof(databaseMaintenance));
        }

        public void Deinitialise()
        {
            DatabaseInitialiser.Deinitialise();
        }

        public bool Initialised => DatabaseInitialiser.Initialised;

        public void InitialiseIfRequired()
        {
            if (DatabaseInitialiser.Initialised)
            {
                Log.Info("Database is already initialised. Exiting.");
                return;
            }

            IClientDatabaseMaintenance databaseMaintenance = databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

            DatabaseStatus status = databaseMaintenance.GetDatabaseStatus();
            // Any other status, such as Restoring or DoesNotExist, is logged and thrown as
            // InvalidOperationException. DatabaseInitialization.Run catches this in its general
            // handler and maps it to DatabaseUnusable.
            if (status != DatabaseStatus.Online)
            {
                string message = $"Unable to initialise database as it is not online. Current status: '{status}'";
                Log.Warn(message);

                throw new InvalidOperationException(message);
            }

            DatabaseInitialiser.InitialiseClientDatabase(
                MachineSettings.Instance.DatabaseConnectionString,
                DirectoryManager.CommonProgramDataFolder,
                DirectoryManager.UserProgramDataFolder,
                MachineSettings.Instance.SyncEnabled);

            Database.DatabaseInstanceRetriever = new Database.DatabaseInstance(Services.ConnectDatabaseCreator.GetOrCreateDatabase);

            // This query goes through the retriever installed just above. If it fails, the
            // exception leaves InitialiseIfRequired.
            Database.Instance.ExecuteScript("select * from Version");
        }
    }
}
