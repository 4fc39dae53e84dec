namespace Silhouette.Connect.Services
{
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Silhouette.Api.ClientConfiguration;
    using Silhouette.Connect.Authentication;
    using Silhouette.Connect.Configuration;

    /// <summary>
    /// Reads the client configuration from the sync server's unversioned, anonymous clientconfiguration endpoint.
    /// </summary>
    public class ClientConfigurationService : IClientConfigurationService
    {
        private readonly IHttpClientFactory httpClientFactory;

        public ClientConfigurationService(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }

        public Task<ClientConfigurationDto> GetClientConfiguration(CancellationToken cancellationToken)
        {
            HttpClient client = this.httpClientFactory.CreateClient();
            // The path is appended as is. For example, a root of "X" gives
            // "X/api/clientconfiguration".
            string url = MachineSettings.GetRootUrl() + "/api/clientconfiguration";
            Log.DebugFormat("Reading client configuration from '{0}'", url);
            // The token cancels the request; no timeout is set here.
            return client.GetAsync<ClientConfigurationDto>(url, cancellationToken);
        }
    }
}
