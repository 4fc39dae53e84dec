/*
 * Creates sync web clients that share the injected authentication manager, taking only the proxy
 * from the connection details.
 */
using System;
using Silhouette.Connect.Authentication;
using Silhouette.Synchronisation.Implementation;

namespace Silhouette.Connect.Sync
{
    public class SynchronisationWebClientFactory : ISynchronisationWebClientFactory
    {
        private readonly IAuthenticationManager authenticationManager;

        public SynchronisationWebClientFactory(IAuthenticationManager authenticationManager)
        {
            this.authenticationManager = authenticationManager ?? throw new ArgumentNullException(nameof(authenticationManager));
        }

        public ISynchronisationWebClient Create(SyncConnectionDetails connectionDetails)
        {
            // A null proxy gives a null string, and a null connectionDetails throws
            // NullReferenceException.
            return new SynchronisationWebClient(connectionDetails.ProxyUrl?.ToString(), authenticationManager);
        }
    }
}
