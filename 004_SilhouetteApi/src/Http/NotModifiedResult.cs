/*
 * A 304 Not Modified result that carries its own ETag and Cache-Control values and applies them to
 * the response after the base class has built it.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;

namespace Silhouette.Api.Http
{
    public class NotModifiedResult : StatusCodeResult, IHttpActionResultWithHeaders
    {
        public ResultHeaders Headers { get; } = new ResultHeaders();

        public NotModifiedResult(HttpRequestMessage request)
            : base(HttpStatusCode.NotModified, request)
        {
        }

        public NotModifiedResult(ApiController controller)
            : base(HttpStatusCode.NotModified, controller)
        {
        }

        public override async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            HttpResponseMessage message = await base.ExecuteAsync(cancellationToken);
            // Both header values replace those on the base response, even when they were left
            // null.
            return message.WithHeaders(Headers);
        }
    }
}
