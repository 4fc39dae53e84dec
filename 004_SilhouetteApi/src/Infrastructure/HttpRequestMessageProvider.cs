/*
 * Holds one HttpRequestMessage that callers set and read through IHttpRequestMessageProvider.
 */
using System.Net.Http;

namespace Silhouette.Api.Infrastructure
{
    public class HttpRequestMessageProvider : IHttpRequestMessageProvider
    {
        public HttpRequestMessage HttpRequestMessage { get; set; }
    }
}
