/*
 * Adds a default Cache-Control header to any response whose inner handlers left none. It always
 * sets no-cache, and also no-store when the response has no ETag.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Silhouette.Api.Infrastructure
{
    public class CacheControlHeaderHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);

            // A Cache-Control header already set further down the pipeline is left untouched. With
            // an ETag, a client may store the response but must revalidate it.
            if (response.Headers.CacheControl == null)
            {
                CacheControlHeaderValue cc = new CacheControlHeaderValue()
                {
                    NoCache = true
                };

                if (response.Headers.ETag == null)
                {
                    cc.NoStore = true;
                }
                response.Headers.CacheControl = cc;
            }

            return response;
        }
    }
}
