/*
 * Reads the If-None-Match request header, either to fetch the first entity tag without its quotes
 * or to test whether any listed tag equals a given value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Silhouette.Api.Http
{
    public static class HttpRequestMessageExtensions
    {
        public static string? GetETag(this HttpRequestMessage request)
        {
            if (request.Headers.TryGetValues("If-None-Match", out IEnumerable<string> tags))
            {
                string? tag = tags.FirstOrDefault();
                if (tag != null)
                {
                    // Trim strips quote characters only at the two ends, so a quoted v1 gives v1.
                    return tag.Trim('"');
                }
            }

            return null;
        }

        public static bool DoesETagMatch(this HttpRequestMessage request, string? etag)
        {
            if (etag == null)
            {
                return false;
            }

            if (request.Headers.TryGetValues("If-None-Match", out IEnumerable<string> tags))
            {
                foreach (string tag in tags)
                {
                    // Each value is compared first as sent and then with its quotes trimmed, so a
                    // header value of quoted v1 matches an etag of v1 and also of quoted v1.
                    if (tag == etag)
                    {
                        return true;
                    }

                    if (tag?.Trim('"') == etag)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
