// Stand-in for Microsoft.AspNet.WebApi.Owin (package not served): UseWebApi adds Web API's own
// HttpServer, with the given HttpConfiguration, to the OWIN pipeline.
using System;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            return UseWebApi(builder, new HttpServer(configuration));
        }

        /// <summary>The server is disposed with the host (host.OnAppDisposing).</summary>
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpServer httpServer)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (httpServer == null) throw new ArgumentNullException(nameof(httpServer));
            if (builder.Properties.TryGetValue("host.OnAppDisposing", out var value) && value is CancellationToken appDisposing)
            {
                appDisposing.Register(httpServer.Dispose);
            }
            return builder.Use(typeof(HttpMessageHandlerAdapter), httpServer);
        }
    }
}
