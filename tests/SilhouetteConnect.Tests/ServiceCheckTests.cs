using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Silhouette.Synchronisation;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// Choosing syncing in mode selection checks the sync server's address with ServiceCheck before the mode is
    /// kept; here the server is an HTTP listener on this machine.
    /// </summary>
    public class ServiceCheckTests
    {
        /// <summary>
        /// A SOAP reply shaped like the sync service's ping response, which ServiceCheck accepts as
        /// a successful ping.
        /// </summary>
        private const string PingResponse =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            "<PingResponse xmlns=\"http://tempuri.org/\"><PingResult>pong</PingResult></PingResponse>" +
            "</soap:Body></soap:Envelope>";

        [Fact]
        public void Sync_service_that_answers_the_ping_passes_the_connection_check()
        {
            using (var server = new OneShotServer(200, "text/xml; charset=utf-8", PingResponse))
            {
                // The listener prefix covers every path under Url, so the service path reaches the
                // same listener.
                var check = new ServiceCheck(server.Url + "ServiceView.asmx", null);

                Assert.Equal(PingResult.Succeeded, check.Ping(null));
                Assert.Null(check.GetLastException());
                // The SOAP action names Ping in the service's namespace, showing the check really
                // called Ping.
                Assert.Contains("http://tempuri.org/Ping", server.SoapAction);
            }
        }

        [Fact]
        public void Failed_connection_checks_tell_why()
        {
            // Nothing listens on the port.
            var unreachable = new ServiceCheck($"http://127.0.0.1:{ProgramHost.FreePort()}/ServiceView.asmx", null);
            // With nothing listening, the failure is kept as a WebException and GetLastException
            // returns it.
            Assert.Equal(PingResult.UnableToEstablishConnection, unreachable.Ping(null));
            Assert.IsType<WebException>(unreachable.GetLastException());

            // A web server, but no sync service at that address.
            using (var server = new OneShotServer(404, "text/html", "<html>Not found</html>"))
            {
                var notFound = new ServiceCheck(server.Url + "ServiceView.asmx", null);
                // A 404 is told apart from a 200 with the wrong content below; each gives its own
                // result.
                Assert.Equal(PingResult.UnableToConnectCheckURL, notFound.Ping(null));
            }

            // A web server that answers, but not as the service.
            using (var server = new OneShotServer(200, "text/html", "<html>Welcome</html>"))
            {
                var wrongService = new ServiceCheck(server.Url + "ServiceView.asmx", null);
                Assert.Equal(PingResult.ConnectionEstablishedNoValidResponse, wrongService.Ping(null));
            }
        }

        /// <summary>
        /// Answers the first request with the given status and body.
        /// </summary>
        private sealed class OneShotServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Task serving;

            public OneShotServer(int status, string contentType, string body)
            {
                Url = $"http://127.0.0.1:{ProgramHost.FreePort()}/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Only the first request is answered; a later request to the same server gets no
                // reply.
                serving = Task.Run(async () =>
                {
                    var context = await listener.GetContextAsync();
                    SoapAction = context.Request.Headers["SOAPAction"];
                    // The request body is read to its end before the response is written.
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        await reader.ReadToEndAsync();
                    }

                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    // The length is set before writing, so the reply goes out with a fixed length
                    // rather than chunked.
                    context.Response.ContentLength64 = bytes.Length;
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
            }

            public string Url { get; }

            public string SoapAction { get; private set; }

            public void Dispose()
            {
                // Closing the listener also ends a GetContextAsync that is still waiting because
                // no request came.
                listener.Close();
            }
        }
    }
}
