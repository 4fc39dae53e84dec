namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Server-side data access for network configuration rows. It declares no queries and passes
    /// the connection to its base class.
    /// </summary>
    internal class NetworkConfiguration_server_dataAccess : NetworkConfiguration_dataAccess, INetworkConfiguration_dataAccess
    {
        public NetworkConfiguration_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
