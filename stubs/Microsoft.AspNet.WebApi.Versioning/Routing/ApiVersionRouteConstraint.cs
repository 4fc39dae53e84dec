// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): the "apiVersion" inline
// route constraint, as in "v{version:apiVersion}/ping": the segment must be a valid API version.
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http.Routing;

namespace Microsoft.Web.Http.Routing
{
    public sealed class ApiVersionRouteConstraint : IHttpRouteConstraint
    {
        public bool Match(HttpRequestMessage request, IHttpRoute route, string parameterName, IDictionary<string, object> values, HttpRouteDirection routeDirection)
        {
            if (string.IsNullOrEmpty(parameterName) || values == null || !values.TryGetValue(parameterName, out var value))
            {
                return false;
            }
            if (routeDirection == HttpRouteDirection.UriGeneration)
            {
                return !string.IsNullOrEmpty(value as string ?? value?.ToString());
            }
            return ApiVersion.TryParse(value as string, out _);
        }
    }
}
