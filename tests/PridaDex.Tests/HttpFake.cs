using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PridaDex.Tests
{
    /// <summary>
    /// A web server on 127.0.0.1 whose pages come from the test; it keeps every request it got.
    /// </summary>
    public sealed class HttpFake : IDisposable
    {
        public sealed class Request
        {
            public string Method;
            public string Page;
            public string Query;
            public string ContentType;
            public string Body;
        }

        public sealed class Reply
        {
            public int Status = 200;
            public string Html = "<html><body></body></html>";
            public string Location;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Request, Reply> pages;
        public readonly List<Request> Requests = new List<Request>();
        public readonly int Port;

        public HttpFake(Func<Request, Reply> pages)
        {
            this.pages = pages;
            // HttpListener needs a fixed port in its prefix, so a free one is taken from a briefly
            // bound TcpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Requests are served one at a time on this thread, so a page function that
                    // blocks holds up every later request.
                    HttpListenerContext context = listener.GetContext();
                    var request = new Request
                    {
                        Method = context.Request.HttpMethod,
                        Page = context.Request.Url.AbsolutePath.TrimStart('/'),
                        Query = context.Request.Url.Query,
                        ContentType = context.Request.ContentType ?? "",
                    };
                    // Latin-1 keeps every byte of a multipart body as one character.
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.GetEncoding("iso-8859-1")))
                        request.Body = reader.ReadToEnd();
                    // The test reads Requests from its own thread, hence the lock.
                    lock (Requests) Requests.Add(request);
                    // A null reply from the test gives status 200 with an empty page.
                    Reply reply = pages(request) ?? new Reply();
                    context.Response.StatusCode = reply.Status;
                    if (reply.Location != null)
                        context.Response.RedirectLocation = reply.Location;
                    byte[] html = Encoding.UTF8.GetBytes(reply.Html);
                    // The length is set before the body is written, so the response is not sent
                    // chunked.
                    context.Response.ContentLength64 = html.Length;
                    context.Response.OutputStream.Write(html, 0, html.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            try
            {
                // A failure while stopping is ignored so disposing never fails the test.
                listener.Stop();
            }
            catch
            {
            }
        }
    }
}
