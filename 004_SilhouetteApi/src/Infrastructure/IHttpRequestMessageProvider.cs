/*
 * Exposes an HttpRequestMessage to code that needs the request.
 */
using System.Net.Http;

namespace Silhouette.Api.Infrastructure
{
    public interface IHttpRequestMessageProvider
    {
        HttpRequestMessage HttpRequestMessage { get; }
    }
}
