namespace Silhouette.Connect.Services
{
    using System;
    using Castle.MicroKernel.Lifestyle.Scoped;
    using Silhouette.Connect.Configuration;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Framework;

    /// <summary>
    /// Holds the client database of one Windsor scope (an OWIN request, or a scope such as a sync's). It is
    /// registered scoped, so each scope opens its own database and closes it when the scope ends. Outside any
    /// scope (the UI thread, start-up work) the program shares one database.
    /// </summary>
    public sealed class ConnectDatabaseCreator : IDisposable
    {
        private static readonly object SharedLock = new object();
        private static ConnectDatabaseCreator shared;
        private static Database.DatabaseInstance sharedRetriever;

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
        /// The database of the current scope, or the shared one outside any scope; this is
        /// <see cref="Database.DatabaseInstanceRetriever"/> once the data access layer is initialised. Each
        /// initialisation installs a new retriever, and the shared database is opened again for it, since
        /// deinitialising disposes the one in use.
        /// </summary>
        public static Database GetOrCreateDatabase()
        {
            if (CallContextLifetimeScope.ObtainCurrentScope() != null)
            {
                return Program.WindsorContainer.Resolve<ConnectDatabaseCreator>().Database;
            }

            lock (SharedLock)
            {
                var retriever = Database.DatabaseInstanceRetriever;
                if (shared == null || !ReferenceEquals(sharedRetriever, retriever))
                {
                    shared = new ConnectDatabaseCreator(new DirectoryManager());
                    sharedRetriever = retriever;
                }

                return shared.Database;
            }
        }

        public void Dispose()
        {
            this.database?.Dispose();
            this.database = null;
        }
    }
}
