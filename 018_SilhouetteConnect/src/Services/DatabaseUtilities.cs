/*
 * Resolves the data access layer initialiser from the program's Windsor container and runs its
 * conditional initialisation. It releases the initialiser in finally so the container frees it
 * even when initialisation throws.
 */
using Silhouette.Connect.Initialization;

namespace Silhouette.Connect.Services
{
    public static class DatabaseUtilities
    {
        public static void InitialiseDatabase()
        {
            Log.Info("Initialising database");
            var dataAccessLayerInitialization = Program.WindsorContainer.Resolve<IDataAccessLayerInitialization>();
            try
            {
                dataAccessLayerInitialization.InitialiseIfRequired();
            }
            finally
            {
                Program.WindsorContainer.Release(dataAccessLayerInitialization);
            }
        }
    }
}
