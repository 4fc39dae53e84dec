// Stand-in for Microsoft.Owin.Host.HttpListener (package not served): the server factory that
// Microsoft.Owin.Hosting loads by name; it serves an OWIN application with System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Owin.Host.HttpListener
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class OwinServerFactory
    {
        /// <summary>Announces the server to the builder's properties.</summary>
        public static void Initialize(IDictionary<string, object> properties)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            properties["owin.Version"] = "1.0";
        }

        /// <summary>
        /// Starts listening on every entry of host.Addresses (scheme, host, port, path) and returns the
        /// server; disposing it stops listening.
        /// </summary>
        public static IDisposable Create(AppFunc app, IDictionary<string, object> properties)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            var server = new OwinHttpListener(app);
            var addresses = properties.TryGetValue("host.Addresses", out var value) ? value as IList<IDictionary<string, object>> : null;
            foreach (var address in addresses ?? new List<IDictionary<string, object>>())
            {
                server.AddPrefix(Get(address, "scheme") ?? "http", Get(address, "host") ?? "localhost", Get(address, "port"), Get(address, "path") ?? string.Empty);
            }
            server.Start();
            return server;
        }

        private static string Get(IDictionary<string, object> address, string key)
        {
            return address.TryGetValue(key, out var value) ? value as string : null;
        }
    }
}
