using System.Web.Http;
using log4net;
using Owin;
using Silhouette.Api.Infrastructure;

namespace Silhouette.Connect.Infrastructure
{
    public partial class Startup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));

        /// <summary>
        /// The "/api" branch: the API's and the camera API's controllers under their attribute routes, with API
        /// versioning, each resolved from the container.
        /// </summary>
        private static void ConfigureWebApi(IAppBuilder app)
        {
            HttpConfiguration configuration = WebApiConfig();
            SilhouetteApiConfiguration.Register(configuration);
            app.UseWebApi(configuration);
        }
    }
}
