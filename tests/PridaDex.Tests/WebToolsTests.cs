/*
 * Checks that an HTTP upload from WebTools is sent through the proxy set on it. A local listener
 * stands in as the proxy, and the test reads the first request line it receives.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace PridaDex.Tests
{
    public class WebToolsTests
    {
        [Fact]
        public void Http_upload_goes_through_the_proxy_that_was_set()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            Task upload = null;
            try
            {
                WebTools.SetProxyServer("127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port);
                // The upload runs on its own task because it blocks waiting for a reply that the
                // listener never sends.
                upload = Task.Run(() =>
                {
                    string message = "";
                    WebTools.HttpUploadFiles("reports.invalid", "/upload.php", null, null, 0, false, null, null, null, null, ref message);
                });

                Task<TcpClient> accepted = proxy.AcceptTcpClientAsync();
                Assert.True(accepted.Wait(10000), "the upload did not reach the proxy");
                // A request sent to a proxy carries the full URL in its request line, and that
                // line is what is compared here.
                using (TcpClient client = accepted.Result)
                    Assert.Equal("POST http://reports.invalid/upload.php HTTP/1.1", new StreamReader(client.GetStream()).ReadLine());
            }
            finally
            {
                // Stopping the listener drops the connection, so the waiting upload ends within
                // the wait below.
                proxy.Stop();
                upload?.Wait(10000);
                // The private static proxy field is put back to the default proxy, so later tests
                // are not routed to the stopped listener.
                typeof(WebTools).GetField("proxy", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, WebRequest.DefaultWebProxy);
            }
        }
    }
}
