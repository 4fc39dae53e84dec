using System;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using Castle.Windsor;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;
using Microsoft.Web.Http.Versioning;
using Owin;
using Silhouette.Api;
using Silhouette.Api.Infrastructure;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure.Authentication;
using Silhouette.M2.Api.Infrastructure;

namespace Silhouette.Connect.Infrastructure
{
    public partial class Startup
    {
        /// <summary>
        /// Builds the OWIN pipeline for the local web server. Middleware order matters, because
        /// each request passes through the middleware in the order it was added.
        /// </summary>
        public void Configuration(IAppBuilder app)
        {
            // Added first, so Windsor's per-request lifestyle is in place before any later
            // middleware resolves components.
            app.UsePerWebRequestLifestyleOwinMiddleware();
            // Runs before the file server and the APIs, so every later stage sees the
            // authenticated identity.
            app.UseSilhouetteIdentityAuthAuthentication();
            var webPath = DirectoryManager.WebRootFolder;
            Log.InfoFormat("Setting web path: '{0}'", webPath);
            var fileSystem = new PhysicalFileSystem(webPath);
            // Serves WebRootFolder from the site root. EnableDefaultFiles makes a request for a
            // folder, such as /, return its index.html.
            var options = new FileServerOptions {EnableDefaultFiles = true, FileSystem = fileSystem, RequestPath = new PathString(string.Empty)};
            options.StaticFileOptions.OnPrepareResponse = context =>
            {
                if (context.OwinContext.Request.Method == "GET")
                {
                    // Only the GET response for index.html gets no-cache, so the browser
                    // revalidates the page shell on every load while other files keep normal
                    // caching.
                    if (context.File.Name == "index.html")
                    {
                        context.OwinContext.Response.Headers["Cache-Control"] = "no-cache";
                    }
                }
            };
            // The cast assumes that the default content type provider is a
            // FileExtensionContentTypeProvider. The mapping then gives .json files the
            // application/json content type.
            var fileExtensionContentTypeProvider = (FileExtensionContentTypeProvider) options.StaticFileOptions.ContentTypeProvider;
            fileExtensionContentTypeProvider.Mappings[".json"] = "application/json";
            app.UseFileServer(options);
            // Requests under /api branch to ConfigureWebApi and never reach the middleware
            // registered after this line.
            app.Map("/api",ConfigureWebApi);
            var configuration = WebApiConfig();
            app.UseWebApi(configuration);
            // The route is added to the configuration object already given to UseWebApi. Web API
            // matches the constraint against the whole controller name, so only navigate and
            // authentication are reachable through {controller}/{action}.
            configuration.Routes.MapHttpRoute("OutsideApi", "{controller}/{action}", null, new {controller = "navigate|authentication"});
            var hubConfiguration = new HubConfiguration();
            // SignalR is configured last and is given the same Windsor container.
            app.ConfigureSignalR(Program.WindsorContainer, hubConfiguration);
        }

        /// <summary>
        /// Builds the Web API configuration used outside /api. It registers the exception logger
        /// and the API JSON settings, and it makes Windsor create the controllers.
        /// </summary>
        private static HttpConfiguration WebApiConfig()
        {
            var configuration = new HttpConfiguration();
            configuration.Services.Add(typeof(IExceptionLogger),new UnhandledExceptionLogger());
            configuration.Formatters.JsonFormatter.SerializerSettings = JsonConfiguration.GetApiSerializerSettings();
            // Replacing the activator makes every controller come from the Windsor container, so
            // the container supplies its dependencies.
            configuration.Services.Replace(typeof(IHttpControllerActivator), new WindsorCompositionRoot(Program.WindsorContainer));
            return configuration;
        }
    }
}
