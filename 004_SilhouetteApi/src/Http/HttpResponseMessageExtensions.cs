/*
 * Extension methods that copy caching headers onto an outgoing response and return the same
 * response, so the calls can be chained.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Silhouette.Api.Http;

namespace Silhouette.Api.Http
{
    public static class HttpResponseMessageExtensions
    {
        public static HttpResponseMessage WithHeaders(this HttpResponseMessage response, ResultHeaders headers)
        {
            // Throws on a null response, whereas WithETag and WithMaxAge below return null for it.
            if (response == null) throw new ArgumentNullException(nameof(response));

            if (headers != null)
            {
                // Both headers are overwritten, including with null, replacing whatever the
                // response already carried. A null headers object leaves the response untouched.
                response.Headers.CacheControl = headers.CacheControl;
                response.Headers.ETag = headers.ETag;
            }

            return response;
        }

        public static HttpResponseMessage WithETag(this HttpResponseMessage response, string? eTag, bool weak = false)
        {
            if (response == null)
                return null!;

            if (!string.IsNullOrEmpty(eTag))
            {
                response.Headers.ETag = HeaderFactory.CreateETagHeader(eTag, weak);
                // A no-cache directive is added only when none is set, so calling WithMaxAge first
                // keeps its max-age, while calling it afterwards replaces the no-cache.
                if (response.Headers.CacheControl == null)
                {
                    response.Headers.CacheControl = HeaderFactory.CreateNoCacheCacheControlHeader();
                }
            }

            return response;
        }

        public static HttpResponseMessage WithMaxAge(this HttpResponseMessage response, TimeSpan? maxAge)
        {
            if (response == null)
                return null!;

            if (maxAge.HasValue)
            {
                response.Headers.CacheControl = HeaderFactory.CreateMaxAgeCacheControlHeader(maxAge.Value);
            }

            return response;
        }
    }
}
