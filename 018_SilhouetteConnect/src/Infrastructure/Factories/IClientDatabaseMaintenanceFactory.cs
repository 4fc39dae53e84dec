namespace Silhouette.Connect.Infrastructure.Factories
{
    using Silhouette.DataAccess.Framework;

    public interface IClientDatabaseMaintenanceFactory
    {
        /// <summary>
        /// With no argument the database follows the sync setting: LocalDB when sync is enabled,
        /// else SQL Express.
        /// </summary>
        IClientDatabaseMaintenance Create(ClientDatabaseType databaseType = ClientDatabaseType.Current);
    }
}
