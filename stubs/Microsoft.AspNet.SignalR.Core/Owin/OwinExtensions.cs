// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): puts the hub dispatcher into an OWIN pipeline,
// at /signalr (MapSignalR) or for every request (RunSignalR).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class OwinExtensions
    {
        /// <summary>
        /// The path is always this one here, whereas SignalR also has MapSignalR overloads that
        /// take another path.
        /// </summary>
        private const string SignalRPath = "/signalr";

        public static IAppBuilder MapSignalR(this IAppBuilder builder)
        {
            return builder.MapSignalR(new HubConfiguration());
        }

        public static IAppBuilder MapSignalR(this IAppBuilder builder, HubConfiguration configuration)
        {
            var dispatcher = new HubDispatcher(configuration);
            return builder.Use(new Func<AppFunc, AppFunc>(next => environment =>
            {
                var path = environment.TryGetValue("owin.RequestPath", out var value) ? value as string ?? string.Empty : string.Empty;
                if (!string.Equals(path, SignalRPath, StringComparison.OrdinalIgnoreCase) &&
                    !path.StartsWith(SignalRPath + "/", StringComparison.OrdinalIgnoreCase))
                {
                    return next(environment);
                }

                var pathBase = environment.TryGetValue("owin.RequestPathBase", out var basePath) ? basePath as string ?? string.Empty : string.Empty;
                environment["owin.RequestPathBase"] = pathBase + path.Substring(0, SignalRPath.Length);
                environment["owin.RequestPath"] = path.Substring(SignalRPath.Length);
                return dispatcher.ProcessRequest(environment);
            }));
        }

        public static void RunSignalR(this IAppBuilder builder)
        {
            builder.RunSignalR(new HubConfiguration());
        }

        public static void RunSignalR(this IAppBuilder builder, HubConfiguration configuration)
        {
            var dispatcher = new HubDispatcher(configuration);
            builder.Use(new Func<AppFunc, AppFunc>(next => dispatcher.ProcessRequest));
        }
    }
}
