using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Silhouette.Api.Config;

namespace Silhouette.Api.Infrastructure
{
    /// <summary>
    /// Calls the token service (the OpenID Connect authority of the application settings) with the
    /// caller's own bearer token taken from the current request. A refused token throws
    /// <see cref="UnauthorizedAccessException"/> with <see cref="ApiAccessErrorMessage"/>; any
    /// other failure status throws <see cref="HttpRequestException"/>.
    /// </summary>
    public class TokenServiceHttpClient : ITokenServiceHttpClient
    {
        public const string ApiAccessErrorMessage = "The token service refused the access token of this request.";

        private readonly IApplicationSettings applicationSettings;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IHttpRequestMessageProvider requestMessageProvider;

        public TokenServiceHttpClient(IApplicationSettings applicationSettings, IHttpClientFactory httpClientFactory, IHttpRequestMessageProvider requestMessageProvider)
        {
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            this.requestMessageProvider = requestMessageProvider ?? throw new ArgumentNullException(nameof(requestMessageProvider));
        }

        public async Task<TResult> GetAsync<TResult>(string url)
        {
            using (var client = await CreateClient())
            using (var response = await client.GetAsync(url))
            {
                return await ReadResult<TResult>(response);
            }
        }

        public async Task<TResult> PostAsync<TResult>(string url, object payload)
        {
            using (var client = await CreateClient())
            using (var response = await client.PostAsJsonAsync(url, payload))
            {
                return await ReadResult<TResult>(response);
            }
        }

        private async Task<HttpClient> CreateClient()
        {
            string authority = await applicationSettings.GetOpenIdConnectAuthorityAsync();
            var client = httpClientFactory.CreateClient(nameof(TokenServiceHttpClient));
            client.BaseAddress = new Uri(authority.EndsWith("/") ? authority : authority + "/");
            AuthenticationHeaderValue authorization = requestMessageProvider.HttpRequestMessage?.Headers.Authorization;
            if (authorization != null)
            {
                client.DefaultRequestHeaders.Authorization = authorization;
            }

            return client;
        }

        private static async Task<TResult> ReadResult<TResult>(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new UnauthorizedAccessException(ApiAccessErrorMessage);
            }

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<TResult>();
        }
    }
}
