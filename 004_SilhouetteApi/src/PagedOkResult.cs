/*
 * Obsolete 200 OK action result that inherits content negotiation from Web API's
 * OkNegotiatedContentResult.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Results;

namespace Silhouette.Api
{
    [System.Obsolete("Use PaginatedDatasetResponse")]
    public class PagedOkResult<T> : OkNegotiatedContentResult<T>
    {
        private PagedOkResult(T content, IContentNegotiator contentNegotiator, HttpRequestMessage request, IEnumerable<MediaTypeFormatter> formatters) : base(content, contentNegotiator, request, formatters)
        {
        }

        /// <summary>
        /// Only the content and the controller reach the base class, which takes the request and
        /// formatters from the controller.
        /// </summary>
        public PagedOkResult(T content, int pageNumber, int pageSize, int totalCount, ApiController controller ) : base(content, controller)
        {
        }
    }
}
