// Stand-in for Microsoft.Owin.Host.HttpListener (package not served): the OWIN 1.0 environment of one
// HttpListener request, and the writing of the OWIN response (status, headers, body) back to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;

namespace Microsoft.Owin.Host.HttpListener
{
    internal sealed class OwinEnvironment
    {
        private readonly HttpListenerContext context;
        private readonly List<Tuple<Action<object>, object>> onSendingHeaders = new List<Tuple<Action<object>, object>>();
        private readonly ResponseStream responseBody;
        private bool headersSent;

        public OwinEnvironment(HttpListenerContext context, string pathBase, CancellationToken serverStopping)
        {
            this.context = context;
            var request = context.Request;
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in request.Headers.AllKeys)
            {
                requestHeaders[name] = new[] { request.Headers.Get(name) };
            }
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            var query = request.Url.Query;
            responseBody = new ResponseStream(context.Response.OutputStream, () => SendHeaders(false));
            // owin.CallCancelled here is the server's stopping token, so it fires only when the
            // server stops and not when the client disconnects, as it does in the library's host.
            Dictionary = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["owin.Version"] = "1.0",
                ["owin.CallCancelled"] = serverStopping,
                ["owin.RequestMethod"] = request.HttpMethod,
                ["owin.RequestScheme"] = request.Url.Scheme,
                ["owin.RequestPathBase"] = pathBase,
                ["owin.RequestPath"] = path.Substring(pathBase.Length),
                ["owin.RequestQueryString"] = query.StartsWith("?", StringComparison.Ordinal) ? query.Substring(1) : query,
                ["owin.RequestProtocol"] = "HTTP/" + request.ProtocolVersion.ToString(2),
                ["owin.RequestHeaders"] = requestHeaders,
                ["owin.RequestBody"] = request.InputStream,
                ["owin.ResponseHeaders"] = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase),
                ["owin.ResponseBody"] = responseBody,
                ["server.RemoteIpAddress"] = request.RemoteEndPoint?.Address.ToString(),
                ["server.RemotePort"] = request.RemoteEndPoint?.Port.ToString(CultureInfo.InvariantCulture),
                ["server.LocalIpAddress"] = request.LocalEndPoint?.Address.ToString(),
                ["server.LocalPort"] = request.LocalEndPoint?.Port.ToString(CultureInfo.InvariantCulture),
                ["server.IsLocal"] = request.IsLocal,
                ["server.OnSendingHeaders"] = new Action<Action<object>, object>((callback, state) =>
                {
                    if (headersSent) throw new InvalidOperationException("The response headers have already been sent.");
                    onSendingHeaders.Add(Tuple.Create(callback, state));
                }),
                ["System.Net.HttpListenerContext"] = context,
            };
        }

        public IDictionary<string, object> Dictionary { get; }

        /// <summary>The application has finished: send what is left and end the response.</summary>
        public void Complete()
        {
            SendHeaders(true);
            try
            {
                responseBody.Flush();
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }

        /// <summary>The application has failed: a 500 when nothing was sent yet, else the connection is dropped.</summary>
        public void Fail()
        {
            if (headersSent)
            {
                context.Response.Abort();
                return;
            }
            headersSent = true;
            try
            {
                context.Response.StatusCode = 500;
                context.Response.ContentLength64 = 0;
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }

        /// <summary>
        /// Sends status and headers once. Without a Content-Length, a response that ends before any
        /// write has an empty body; one that writes or flushes first is sent chunked.
        /// </summary>
        private void SendHeaders(bool final)
        {
            if (headersSent) return;
            for (var i = onSendingHeaders.Count - 1; i >= 0; i--)
            {
                onSendingHeaders[i].Item1(onSendingHeaders[i].Item2);
            }
            headersSent = true;
            var response = context.Response;
            response.StatusCode = Dictionary.TryGetValue("owin.ResponseStatusCode", out var status) && status is int code ? code : 200;
            if (Dictionary.TryGetValue("owin.ResponseReasonPhrase", out var reason) && reason is string phrase && phrase.Length > 0)
            {
                response.StatusDescription = phrase;
            }
            var headers = (IDictionary<string, string[]>)Dictionary["owin.ResponseHeaders"];
            var hasLength = false;
            foreach (var header in headers)
            {
                if (header.Value == null || header.Value.Length == 0) continue;
                var value = string.Join(",", header.Value);
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-length":
                        response.ContentLength64 = long.Parse(value, CultureInfo.InvariantCulture);
                        hasLength = true;
                        break;
                    case "content-type":
                        response.ContentType = value;
                        break;
                    case "transfer-encoding":
                        break;
                    case "connection":
                        if (value.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0) response.KeepAlive = false;
                        break;
                    case "keep-alive":
                        break;
                    default:
                        foreach (var single in header.Value)
                        {
                            response.Headers.Add(header.Key, single);
                        }
                        break;
                }
            }
            if (!hasLength)
            {
                if (final && !responseBody.HasWritten)
                {
                    response.ContentLength64 = 0;
                }
                else if (context.Request.ProtocolVersion >= HttpVersion.Version11)
                {
                    response.SendChunked = true;
                }
            }
        }
    }
}
