// Stand-in for Microsoft.Owin.Host.HttpListener (package not served): accepts requests with
// System.Net.HttpListener (Mono's here), hands each to the OWIN application as an OWIN 1.0
// environment dictionary and writes the response back.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Host.HttpListener
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public sealed class OwinHttpListener : IDisposable
    {
        /// <summary>
        /// The Windows error ERROR_ALREADY_EXISTS, which HttpListener reports on Windows when another
        /// listener holds the address. Mono reports the same conflict as "Prefix already in use", as
        /// "There's another listener" (a second listener in this process) or as a SocketException; the
        /// host reports each with this code, as on Windows.
        /// </summary>
        private const int ErrorAlreadyExists = 183;

        private readonly AppFunc app;
        private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
        private readonly List<string> pathBases = new List<string>();
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();

        public OwinHttpListener(AppFunc app)
        {
            this.app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public void AddPrefix(string scheme, string host, string port, string path)
        {
            var pathBase = (path ?? string.Empty).TrimEnd('/');
            if (pathBase.Length > 0 && pathBase[0] != '/') pathBase = "/" + pathBase;
            listener.Prefixes.Add(scheme + "://" + host + (string.IsNullOrEmpty(port) ? string.Empty : ":" + port) + pathBase + "/");
            pathBases.Add(pathBase);
        }

        public void Start()
        {
            try
            {
                listener.Start();
            }
            catch (HttpListenerException e) when (e.Message.IndexOf("in use", StringComparison.OrdinalIgnoreCase) >= 0
                || e.Message.IndexOf("another listener", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Close();
                throw new HttpListenerException(ErrorAlreadyExists, e.Message);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                Close();
                throw new HttpListenerException(ErrorAlreadyExists, e.Message);
            }
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (stopping.IsCancellationRequested) return;
            stopping.Cancel();
            Close();
        }

        private void Close()
        {
            try
            {
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task AcceptLoop()
        {
            while (!stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (stopping.IsCancellationRequested || !listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                var _ = Task.Run(() => ProcessRequestAsync(context));
            }
        }

        private async Task ProcessRequestAsync(HttpListenerContext context)
        {
            var environment = new OwinEnvironment(context, PathBaseOf(context.Request), stopping.Token);
            try
            {
                await app(environment.Dictionary).ConfigureAwait(false);
                environment.Complete();
            }
            catch (Exception)
            {
                environment.Fail();
            }
        }

        /// <summary>The longest registered path base the request's path starts with.</summary>
        private string PathBaseOf(HttpListenerRequest request)
        {
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            var best = string.Empty;
            foreach (var pathBase in pathBases)
            {
                if (pathBase.Length > best.Length && path.StartsWith(pathBase, StringComparison.OrdinalIgnoreCase)
                    && (path.Length == pathBase.Length || path[pathBase.Length] == '/'))
                {
                    best = pathBase;
                }
            }
            return best;
        }
    }
}
