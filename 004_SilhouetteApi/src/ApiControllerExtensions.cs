/*
 * Adds an obsolete PagedOk extension to Web API controllers that wraps content and paging figures
 * (page number, page size, total count) in a PagedOkResult tied to the calling controller.
 */
using System.Web.Http;

namespace Silhouette.Api
{
    internal static class ApiControllerExtensions
    {
        [System.Obsolete("Please use PaginatedDatasetResponse<T> instead.")]
        public static PagedOkResult<T> PagedOk<T>(
            this ApiController controller,
            T content,
            int pageNumber,
            int pageSize,
            int totalCount)
        {
            return new PagedOkResult<T>(content, pageNumber, pageSize, totalCount, controller);
        }
    }
}
