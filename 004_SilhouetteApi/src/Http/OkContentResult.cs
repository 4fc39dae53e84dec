/*
 * A 200 OK result with negotiated content, extending OkNegotiatedContentResult with a
 * ResultHeaders holder whose ETag and Cache-Control values are written onto the response it
 * produces.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;

namespace Silhouette.Api.Http
{
    public class OkContentResult<T> : OkNegotiatedContentResult<T>, IHttpActionResultWithHeaders
    {
        public ResultHeaders Headers { get; } = new ResultHeaders();

        public OkContentResult(
            T content,
            IContentNegotiator contentNegotiator,
            HttpRequestMessage request,
            IEnumerable<MediaTypeFormatter> formatters)
            : base(content, contentNegotiator, request, formatters)
        {
        }

        public OkContentResult(T content, ApiController controller)
            : base(content, controller)
        {
        }

        public override async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            HttpResponseMessage message = await base.ExecuteAsync(cancellationToken);
            // Headers are applied after content negotiation has built the message, so they must be
            // set through the result extensions before the result executes.
            return message.WithHeaders(Headers);
        }
    }
}
