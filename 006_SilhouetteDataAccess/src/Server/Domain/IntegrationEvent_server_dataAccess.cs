/*
 * Server-side data access for integration events. It declares no queries and forwards the
 * connection to its base class.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class IntegrationEvent_server_dataAccess : IntegrationEvent_dataAccess, IIntegrationEvent_dataAccess
    {
        public IntegrationEvent_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
