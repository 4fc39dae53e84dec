namespace Silhouette.Connect.Authentication
{
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    /// <summary>
    /// JSON calls to the server's HTTP API. An unsuccessful status is thrown as an <see cref="ApiException"/>.
    /// </summary>
    public static class HttpClientExtensions
    {
        public static async Task<T> GetAsync<T>(this HttpClient client, string url, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) keeps the continuation off the UI context, so a UI thread
            // blocking on the task doesn't deadlock here.
            using (HttpResponseMessage response = await client.GetAsync(url, cancellationToken).ConfigureAwait(false))
            {
                return await ReadResponse<T>(response).ConfigureAwait(false);
            }
        }

        public static async Task<T> PostAsync<T>(this HttpClient client, string url, HttpContent content, CancellationToken cancellationToken)
        {
            using (HttpResponseMessage response = await client.PostAsync(url, content, cancellationToken).ConfigureAwait(false))
            {
                return await ReadResponse<T>(response).ConfigureAwait(false);
            }
        }

        private static async Task<T> ReadResponse<T>(HttpResponseMessage response)
        {
            // When there is no content the body is null, which yields default(T) below.
            string body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // The message holds the method, address, status code and reason, but not the body.
                throw new ApiException(response.StatusCode, $"{response.RequestMessage?.Method} {response.RequestMessage?.RequestUri} returned {(int)response.StatusCode} {response.ReasonPhrase}");
            }

            // An empty body gives default(T), e.g. null for a class or 0 for int.
            return string.IsNullOrEmpty(body) ? default : JsonConvert.DeserializeObject<T>(body);
        }
    }
}
