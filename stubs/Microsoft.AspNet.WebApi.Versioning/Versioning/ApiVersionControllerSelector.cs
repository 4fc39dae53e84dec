// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): picks the controller by the
// API version the request asks for. For attribute routes the version is the value of the route
// parameter constrained with "apiVersion"; among the controllers the route matched, the one that
// declares that version (or is version-neutral) is chosen. A request for a version no matched
// controller has, or without a version where one is needed, is answered 400 by
// ApiVersioningOptions.ErrorResponses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;
using Microsoft.Web.Http.Routing;

namespace Microsoft.Web.Http.Versioning
{
    internal sealed class ApiVersionControllerSelector : IHttpControllerSelector
    {
        private const string SubRoutesKey = "MS_SubRoutes";
        private const string ActionsKey = "actions";

        private readonly IHttpControllerSelector inner;
        private readonly ApiVersioningOptions options;
        private readonly HttpConfiguration configuration;
        private readonly Lazy<IDictionary<string, HttpControllerDescriptor>> mapping;

        public ApiVersionControllerSelector(IHttpControllerSelector inner, ApiVersioningOptions options, HttpConfiguration configuration)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            mapping = new Lazy<IDictionary<string, HttpControllerDescriptor>>(BuildMapping);
        }

        public IDictionary<string, HttpControllerDescriptor> GetControllerMapping()
        {
            return mapping.Value;
        }

        /// <summary>
        /// Web API's own mapping leaves out controllers whose names clash (a PingController in two
        /// namespaces, of different API versions); here each of them stays in, under its full type
        /// name, so that attribute routing maps their routes too.
        /// </summary>
        private IDictionary<string, HttpControllerDescriptor> BuildMapping()
        {
            var result = new Dictionary<string, HttpControllerDescriptor>(inner.GetControllerMapping(), StringComparer.OrdinalIgnoreCase);
            var mapped = new HashSet<Type>(result.Values.Select(descriptor => descriptor.ControllerType));
            var services = configuration.Services;
            foreach (var type in services.GetHttpControllerTypeResolver().GetControllerTypes(services.GetAssembliesResolver()).Where(type => !mapped.Contains(type)))
            {
                var name = type.Name.EndsWith(DefaultHttpControllerSelector.ControllerSuffix, StringComparison.OrdinalIgnoreCase)
                    ? type.Name.Substring(0, type.Name.Length - DefaultHttpControllerSelector.ControllerSuffix.Length)
                    : type.Name;
                result[type.FullName] = new HttpControllerDescriptor(configuration, name, type);
            }
            return result;
        }

        public HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            var routeData = request.GetRouteData();
            var subRoutes = routeData?.GetSubRoutes()?.ToArray() ?? new IHttpRouteData[0];
            var candidates = subRoutes
                .SelectMany(subRoute => Actions(subRoute).Select(action => new { SubRoute = subRoute, action.ControllerDescriptor }))
                .GroupBy(c => c.ControllerDescriptor)
                .ToList();
            if (candidates.Count == 0)
            {
                var controller = inner.SelectController(request);
                var requested = Requested(null, out var rawVersion);
                if (!ControllerVersions.Of(controller, options.DefaultApiVersion).Accepts(requested))
                {
                    throw Error(request, requested, rawVersion);
                }
                return controller;
            }

            var requestedVersion = Requested(subRoutes, out var raw);
            var matching = candidates.Where(c => ControllerVersions.Of(c.Key, options.DefaultApiVersion).Accepts(requestedVersion)).ToList();
            if (matching.Count == 0)
            {
                throw Error(request, requestedVersion, raw);
            }
            if (matching.Count > 1 || candidates.Count == 1)
            {
                // One controller, or several of the same version: Web API's own selector decides (or reports the ambiguity).
                return inner.SelectController(request);
            }
            var chosen = matching[0];
            var values = new HttpRouteValueDictionary();
            foreach (var value in routeData.Values) values[value.Key] = value.Value;
            values[SubRoutesKey] = chosen.Select(c => c.SubRoute).Distinct().ToArray();
            request.SetRouteData(new HttpRouteData(routeData.Route, values));
            return chosen.Key;
        }

        private static IEnumerable<HttpActionDescriptor> Actions(IHttpRouteData subRoute)
        {
            return subRoute.Route?.DataTokens != null && subRoute.Route.DataTokens.TryGetValue(ActionsKey, out var actions) && actions is HttpActionDescriptor[] descriptors
                ? descriptors
                : Enumerable.Empty<HttpActionDescriptor>();
        }

        /// <summary>The version in the route (null when the route has none); the default one when it may be assumed.</summary>
        private ApiVersion Requested(IEnumerable<IHttpRouteData> subRoutes, out string raw)
        {
            raw = null;
            foreach (var subRoute in subRoutes ?? Enumerable.Empty<IHttpRouteData>())
            {
                foreach (var constraint in subRoute.Route.Constraints.Where(c => c.Value is ApiVersionRouteConstraint))
                {
                    if (subRoute.Values.TryGetValue(constraint.Key, out var value) && value != null)
                    {
                        raw = value.ToString();
                        return ApiVersion.TryParse(raw, out var version) ? version : null;
                    }
                }
            }
            return options.AssumeDefaultVersionWhenUnspecified ? options.DefaultApiVersion : null;
        }

        private HttpResponseException Error(HttpRequestMessage request, ApiVersion requested, string raw)
        {
            ErrorResponseContext context;
            if (raw == null && requested == null)
            {
                context = new ErrorResponseContext(request, HttpStatusCode.BadRequest, "ApiVersionUnspecified",
                    "An API version is required, but was not specified.", null);
            }
            else
            {
                context = new ErrorResponseContext(request, HttpStatusCode.BadRequest, "UnsupportedApiVersion",
                    "The HTTP resource that matches the request URI '" + request.RequestUri + "' does not support the API version '" + (raw ?? requested.ToString()) + "'.",
                    "No route providing a controller name with API version '" + (raw ?? requested.ToString()) + "' was found to match request URI '" + request.RequestUri + "'.");
            }
            return new HttpResponseException(options.ErrorResponses.CreateResponse(context));
        }
    }
}
