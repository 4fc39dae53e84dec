// Stand-in for Microsoft.Owin.Hosting (package not served): starts an OWIN application at a URL.
// The startup's Configuration runs on an app builder, and the server factory of
// Microsoft.Owin.Host.HttpListener (loaded by name, as the real host loads its server) serves the
// built pipeline. Both are called through reflection, so a failure (such as the port being in use)
// surfaces as a TargetInvocationException around the server's HttpListenerException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin.Builder;
using Owin;

namespace Microsoft.Owin.Hosting
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class WebApp
    {
        private const string ServerAssembly = "Microsoft.Owin.Host.HttpListener";
        private const string ServerFactory = "Microsoft.Owin.Host.HttpListener.OwinServerFactory";

        /// <summary>Runs <typeparamref name="TStartup"/>'s Configuration(IAppBuilder) and serves it at <paramref name="url"/>.</summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) })
                ?? throw new EntryPointNotFoundException("No Configuration(IAppBuilder) method was found on " + typeof(TStartup) + ".");
            return Start(url, app =>
            {
                var startup = configuration.IsStatic ? null : Activator.CreateInstance(typeof(TStartup));
                configuration.Invoke(startup, new object[] { app });
            });
        }

        /// <summary>Runs <paramref name="startup"/> on an app builder and serves it at <paramref name="url"/>.</summary>
        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            if (startup == null) throw new ArgumentNullException(nameof(startup));
            var disposing = new CancellationTokenSource();
            var builder = new AppBuilder();
            builder.Properties["host.Addresses"] = new List<IDictionary<string, object>> { ParseAddress(url) };
            builder.Properties["host.OnAppDisposing"] = disposing.Token;
            builder.Properties["host.AppName"] = startup.Method.DeclaringType?.FullName;

            var factory = Assembly.Load(ServerAssembly).GetType(ServerFactory, true);
            factory.GetMethod("Initialize").Invoke(null, new object[] { builder.Properties });
            startup(builder);
            var app = (AppFunc)builder.Build(typeof(AppFunc));
            var server = (IDisposable)factory.GetMethod("Create").Invoke(null, new object[] { app, builder.Properties });
            return new Disposable(() =>
            {
                server.Dispose();
                disposing.Cancel();
            });
        }

        /// <summary>Splits "http://*:9874/path" into scheme, host, port and path ('*' and '+' stand for any host).</summary>
        private static IDictionary<string, object> ParseAddress(string url)
        {
            var schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd < 0) throw new ArgumentException("The URL must start with a scheme, as in http://localhost:9874.", nameof(url));
            var scheme = url.Substring(0, schemeEnd);
            var rest = url.Substring(schemeEnd + 3);
            var slash = rest.IndexOf('/');
            var authority = slash < 0 ? rest : rest.Substring(0, slash);
            var path = slash < 0 ? string.Empty : rest.Substring(slash);
            var colon = authority.LastIndexOf(':');
            var host = colon < 0 || authority.EndsWith("]", StringComparison.Ordinal) ? authority : authority.Substring(0, colon);
            var port = colon < 0 || authority.EndsWith("]", StringComparison.Ordinal)
                ? (string.Equals(scheme, "https", StringComparison.OrdinalIgnoreCase) ? "443" : "80")
                : authority.Substring(colon + 1);
            int.Parse(port, NumberStyles.None, CultureInfo.InvariantCulture);
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["scheme"] = scheme,
                ["host"] = host,
                ["port"] = port,
                ["path"] = path,
            };
        }

        private sealed class Disposable : IDisposable
        {
            private Action dispose;

            public Disposable(Action dispose)
            {
                this.dispose = dispose;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref dispose, null)?.Invoke();
            }
        }
    }
}
