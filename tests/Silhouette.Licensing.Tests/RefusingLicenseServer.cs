// Stand-in for the licence server (a host that can't be had here): a SOAP endpoint on 127.0.0.1
// that answers every GenerateLicense call with a refusal and never issues a licence.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using Silhouette.Licensing.DataTypes;

namespace Silhouette.Licensing.Tests
{
    internal sealed class RefusingLicenseServer : IDisposable
    {
        public const string RefusalMessage = "This licence server issues no licences.";

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;

        public RefusingLicenseServer()
        {
            var port = FreePort();
            // The path only has to look like the service's. The prefix covers the whole port, so
            // any path reaches Serve.
            Url = string.Format("http://127.0.0.1:{0}/licensing/SilhouetteConnectLicenseService.asmx", port);
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            // A background thread cannot keep the test process alive while blocked in GetContext.
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public string Url { get; }

        /// <summary>
        /// The SOAP action and body of the last call received.
        /// </summary>
        public string LastSoapAction { get; private set; }

        public string LastRequest { get; private set; }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port. The listener is stopped straight away
        /// so the caller can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            var port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, and that ends the
                    // thread.
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    // Both values are recorded before any reply is written, so they describe the
                    // call whose response the client has received.
                    LastRequest = reader.ReadToEnd();
                }
                LastSoapAction = context.Request.Headers["SOAPAction"];

                // The response message travels as escaped text inside GenerateLicenseResult, not
                // as nested XML.
                var refusal = new LicenseResponseMessage(LicenseRequestErrorCode.ClientNotFound, RefusalMessage).Serialise();
                var body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                           "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                           "<soap:Body><GenerateLicenseResponse xmlns=\"http://galtetec.com/2/\"><GenerateLicenseResult>" +
                           SecurityElement.Escape(refusal) +
                           "</GenerateLicenseResult></GenerateLicenseResponse></soap:Body></soap:Envelope>";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "text/xml; charset=utf-8";
                // Content length is the UTF-8 byte count, not the string length.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
