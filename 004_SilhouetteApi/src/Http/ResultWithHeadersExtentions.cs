/*
 * Chained setters for the header holder on results, mirroring the response-message versions but
 * throwing on a null result instead of returning null.
 */
using System;
using System.Web.Http;

namespace Silhouette.Api.Http
{
    public static class ResultWithHeadersExtentions
    {
        public static IHttpActionResultWithHeaders WithETag(this IHttpActionResultWithHeaders result, string etag, bool weak = false)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));

            if (!string.IsNullOrEmpty(etag))
            {
                result.Headers.ETag = HeaderFactory.CreateETagHeader(etag, weak);
                // No-cache is only a default: a later WithMaxAge replaces it, and an existing
                // Cache-Control value is kept.
                if (result.Headers.CacheControl == null)
                {
                    result.Headers.CacheControl = HeaderFactory.CreateNoCacheCacheControlHeader();
                }
            }

            return result;
        }

        public static IHttpActionResultWithHeaders WithMaxAge(this IHttpActionResultWithHeaders result, TimeSpan? maxAge)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));

            if (maxAge.HasValue)
            {
                // HeaderFactory throws ArgumentOutOfRangeException for a negative age or one over
                // 365 days.
                result.Headers.CacheControl = HeaderFactory.CreateMaxAgeCacheControlHeader(maxAge.Value);
            }

            return result;
        }
    }
}
