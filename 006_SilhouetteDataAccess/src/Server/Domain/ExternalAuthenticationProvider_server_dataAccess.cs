/*
 * Server-side data access for external authentication providers. It declares no queries of its own
 * and only passes the connection to its base class.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class ExternalAuthenticationProvider_server_dataAccess : ExternalAuthenticationProvider_dataAccess, IExternalAuthenticationProvider_dataAccess
    {
        public ExternalAuthenticationProvider_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
