using System.Web.Http;
using System.Web.Http.Routing;
using Microsoft.Web.Http;
using Microsoft.Web.Http.Routing;

namespace Silhouette.Api.Infrastructure
{
    /// <summary>
    /// Puts the API's routing on a Web API configuration: the attribute routes
    /// "v{version:apiVersion}/..." with the apiVersion constraint, version selection by the
    /// controllers' ApiVersion attributes (4.0 where none is given), error responses that list the
    /// supported versions, and Cache-Control on every response.
    /// </summary>
    public static class SilhouetteApiConfiguration
    {
        public static void Register(HttpConfiguration configuration)
        {
            var constraintResolver = new DefaultInlineConstraintResolver();
            constraintResolver.ConstraintMap.Add("apiVersion", typeof(ApiVersionRouteConstraint));

            configuration.AddApiVersioning(options =>
            {
                options.ReportApiVersions = true;
                options.DefaultApiVersion = new ApiVersion(4, 0);
                options.ErrorResponses = new VersionHeaderIncludingErrorResponseProvider();
            });
            configuration.MapHttpAttributeRoutes(constraintResolver);
            configuration.AddVersionedApiExplorer();
            configuration.MessageHandlers.Add(new CacheControlHeaderHandler());
        }
    }
}
