/*
 * Mutable ETag and Cache-Control values held on a result until it writes its response.
 */
using System.Net.Http.Headers;

namespace Silhouette.Api.Http
{
    public class ResultHeaders
    {
        public EntityTagHeaderValue? ETag { get; set; }

        public CacheControlHeaderValue? CacheControl { get; set; }
    }
}
