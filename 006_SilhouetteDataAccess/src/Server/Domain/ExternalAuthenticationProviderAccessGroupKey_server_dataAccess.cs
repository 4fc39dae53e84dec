/*
 * Server-side data access for external authentication provider access group keys. It adds no
 * queries and forwards the connection and an optional NodaTime clock to its base class.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using NodaTime;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class
        ExternalAuthenticationProviderAccessGroupKey_server_dataAccess : ExternalAuthenticationProviderAccessGroupKey_dataAccess,
                                                                         IExternalAuthenticationProviderAccessGroupKey_dataAccess
    {
        /// <summary>
        /// The clock defaults to null and is passed through unchanged.
        /// </summary>
        public ExternalAuthenticationProviderAccessGroupKey_server_dataAccess(IDataAccess connection, IClock clock = default) : base(connection, clock)
        {
        }
    }
}
