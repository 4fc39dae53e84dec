namespace Silhouette.Connect.Services
{
    using System;
    using Silhouette.Connect.Configuration;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Framework;

    /// <summary>
    /// Holds the client database of one Windsor scope (an OWIN request, or a scope such as a sync's). It is
    /// registered scoped, so each scope opens its own database and closes it when the scope ends; outside a scope
    /// <see cref="GetOrCreateDatabase"/> throws.
    /// </summary>
    public sealed class ConnectDatabaseCreator : IDisposable
    {
        private readonly IConnectDirectoryManager directoryManager;
        private Database database;

        public ConnectDatabaseCreator(IConnectDirectoryManager directoryManager)
        {
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
        }

        public Database Database => this.database ?? (this.database = ServerDatabaseFactory.Create(
            MachineSettings.Instance.DatabaseConnectionString,
            this.directoryManager.GetClinicalImagesDirectory(),
            () => false));

        /// <summary>
        /// The database of the current scope; <see cref="Database.DatabaseInstanceRetriever"/> once the data access
        /// layer is initialised.
        /// </summary>
        public static Database GetOrCreateDatabase()
        {
            return Program.WindsorContainer.Resolve<ConnectDatabaseCreator>().Database;
        }

        public void Dispose()
        {
            this.database?.Dispose();
            this.database = null;
        }
    }
}
