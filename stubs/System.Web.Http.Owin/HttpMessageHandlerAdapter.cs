// Stand-in for Microsoft.AspNet.WebApi.Owin (package not served): turns the OWIN request into an
// HttpRequestMessage for Web API's HttpServer and copies its HttpResponseMessage back. A 404 for
// which no route matched passes the request (body included) on to the next middleware.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter : OwinMiddleware
    {
        private readonly HttpMessageInvoker invoker;
        private readonly HttpConfiguration configuration;

        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpMessageHandler messageHandler)
            : base(next)
        {
            if (messageHandler == null) throw new ArgumentNullException(nameof(messageHandler));
            invoker = new HttpMessageInvoker(messageHandler, disposeHandler: false);
            configuration = (messageHandler as HttpServer)?.Configuration;
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            var owinResponse = context.Response;
            var cancellationToken = owinRequest.CallCancelled;

            // The body is read into memory, and the OWIN request keeps a copy, so a request that
            // Web API passes on can still be read by the next middleware.
            var body = new MemoryStream();
            if (owinRequest.Body != null)
            {
                // Every body is buffered here; Web API's adapter buffers only when its host buffer
                // policy selector asks, and otherwise streams it.
                await owinRequest.Body.CopyToAsync(body).ConfigureAwait(false);
            }
            var bytes = body.ToArray();
            owinRequest.Body = new MemoryStream(bytes, false);
            using (var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri))
            {
                request.Content = new ByteArrayContent(bytes);
                foreach (var header in owinRequest.Headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                request.Properties["MS_OwinContext"] = context;
                request.Properties["MS_OwinEnvironment"] = context.Environment;
                var isLocal = context.Get<bool>("server.IsLocal");
                request.SetRequestContext(new HttpRequestContext
                {
                    Configuration = configuration,
                    Principal = owinRequest.User,
                    IsLocal = isLocal,
                    IncludeErrorDetail = IncludeErrorDetail(isLocal),
                    Url = new UrlHelper(request),
                    VirtualPathRoot = owinRequest.PathBase.HasValue ? owinRequest.PathBase.Value : "/",
                });

                HttpResponseMessage response = null;
                try
                {
                    // An exception here propagates; Web API's adapter first hands it to the
                    // configured exception logger and handler.
                    response = await invoker.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    if (response.StatusCode == HttpStatusCode.NotFound
                        && request.Properties.TryGetValue(HttpPropertyKeys.NoRouteMatched, out var noRoute) && noRoute is bool noRouteMatched && noRouteMatched)
                    {
                        owinRequest.Body = new MemoryStream(bytes, false);
                        await Next.Invoke(context).ConfigureAwait(false);
                        return;
                    }
                    await SendResponseAsync(response, owinResponse, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    response?.Dispose();
                }
            }
        }

        private bool IncludeErrorDetail(bool isLocal)
        {
            switch (configuration?.IncludeErrorDetailPolicy ?? IncludeErrorDetailPolicy.Default)
            {
                case IncludeErrorDetailPolicy.Always:
                    return true;
                case IncludeErrorDetailPolicy.Never:
                    return false;
                default:
                    return isLocal;
            }
        }

        private static async Task SendResponseAsync(HttpResponseMessage response, IOwinResponse owinResponse, Threading.CancellationToken cancellationToken)
        {
            owinResponse.StatusCode = (int)response.StatusCode;
            owinResponse.ReasonPhrase = response.ReasonPhrase;
            foreach (var header in response.Headers)
            {
                if (string.Equals(header.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) continue;
                owinResponse.Headers.SetValues(header.Key, header.Value.ToArray());
            }
            var content = response.Content;
            if (content == null)
            {
                owinResponse.ContentLength = 0;
                return;
            }
            // Reading ContentLength lets the content compute it; a content of unknown length is sent chunked.
            var length = content.Headers.ContentLength;
            foreach (var header in content.Headers)
            {
                owinResponse.Headers.SetValues(header.Key, header.Value.ToArray());
            }
            if (length.HasValue)
            {
                owinResponse.ContentLength = length;
            }
            if (length == 0) return;
            await content.CopyToAsync(owinResponse.Body).ConfigureAwait(false);
        }
    }
}
