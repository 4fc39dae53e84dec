using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galtetec.Scanner;
using Silhouette.Common.EventAggregation;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.Star1Cable;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    public class Star1CentralNetworkTests
    {
        /// <summary>A central on 127.0.0.1 that answers each request with the next status code.</summary>
        private sealed class Central : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Queue<HttpStatusCode> answers;

            public Central(params HttpStatusCode[] answers)
            {
                this.answers = new Queue<HttpStatusCode>(answers);
                // HttpListener cannot bind port 0, so a TcpListener on port 0 borrows a free port
                // from the system and releases it for the HttpListener to take.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                Uri = new Uri($"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/");
                port.Stop();
                // HttpListener prefixes must end in "/", which this Uri already does.
                listener.Prefixes.Add(Uri.ToString());
                listener.Start();
                // Serve runs on the thread pool and is not awaited. It ends when Dispose closes
                // the listener.
                Task.Run(Serve);
            }

            public Uri Uri { get; }

            public List<(string Path, WebHeaderCollection Headers, byte[] Body)> Requests { get; } = new List<(string, WebHeaderCollection, byte[])>();

            private async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Once Dispose closes the listener, GetContextAsync throws, and the loop
                        // ends here.
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    using (var body = new MemoryStream())
                    {
                        // The request is recorded before the response is closed. The client
                        // therefore sees the status only after its request is in Requests.
                        context.Request.InputStream.CopyTo(body);
                        // Serve runs on another thread from the test, so the list is locked.
                        lock (Requests)
                        {
                            Requests.Add((context.Request.Url.AbsolutePath, new WebHeaderCollection { context.Request.Headers }, body.ToArray()));
                        }
                    }
                    // When the queued answers run out, every later request gets OK.
                    context.Response.StatusCode = (int)(answers.Count > 0 ? answers.Dequeue() : HttpStatusCode.OK);
                    context.Response.Close();
                }
            }

            public void Dispose() => listener.Close();
        }

        /// <summary>A central whose ping answers OK with a body that is not the settings.</summary>
        private sealed class GarbledCentral : IStar1CentralNetwork
        {
            /// <summary>
            /// The status is OK and the content type claims JSON, but the body cannot be read as
            /// the settings.
            /// </summary>
            public Task<HttpResponseMessage> Ping() => Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("<html/>", Encoding.UTF8, "application/json") });
            /// <summary>
            /// The monitor test never uploads, so this should not be reached.
            /// </summary>
            public Task<bool> UploadSdr(SDR sdr, Guid patientId, Guid staffId) => throw new NotSupportedException();
        }

        [Fact]
        public async Task UploadSdr_retries_until_central_takes_the_sdr()
        {
            // The first request fails with 500 and the second succeeds. UploadSdr must retry once
            // to return true.
            using (var central = new Central(HttpStatusCode.InternalServerError, HttpStatusCode.OK))
            {
                var sdr = TestSdr.Create();
                var patient = Guid.NewGuid();
                var staff = Guid.NewGuid();

                Assert.True(await new Star1CentralNetwork(central.Uri).UploadSdr(sdr, patient, staff));

                Assert.Equal(2, central.Requests.Count);
                // The first request was refused, so the second is the upload the central accepted.
                var upload = central.Requests[1];
                Assert.Equal("/api/sdr", upload.Path);
                Assert.Equal("sdr", upload.Headers["ImageType"]);
                Assert.Equal(sdr.Id.ToString(), upload.Headers["FileName"]);
                Assert.Equal(patient.ToString(), upload.Headers["PatientId"]);
                Assert.Equal(staff.ToString(), upload.Headers["StaffUserId"]);
                // The body starts with "PK", the zip archive signature.
                Assert.Equal(new[] { (byte)'P', (byte)'K' }, upload.Body.Take(2));
            }
        }

        [Fact]
        public void Monitor_keeps_polling_when_the_ping_body_cannot_be_read()
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var timer = new TestTimer();
            using (var scanners = new SilhouetteScannerMonitor(new TestSettings(), aggregator, null, new DataProcessorFactory(aggregator)))
            {
                // No reference to the monitor is kept; the test drives it only through the timer.
                new Star1CentralNetworkMonitor(new GarbledCentral(), timer, scanners);

                timer.Fire();

                // The poll may finish off the test thread, so wait up to five seconds for the
                // timer to be started again.
                Assert.True(SpinWait.SpinUntil(() => timer.Running, TimeSpan.FromSeconds(5)));
                Assert.False(scanners.Enabled);
            }
        }
    }
}
