// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): adds the versions of the
// controller that answered as api-supported-versions and api-deprecated-versions headers
// (ApiVersioningOptions.ReportApiVersions).
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Web.Http.Filters;

namespace Microsoft.Web.Http.Versioning
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ReportApiVersionsAttribute : ActionFilterAttribute
    {
        private readonly ApiVersion defaultVersion;

        public ReportApiVersionsAttribute()
            : this(ApiVersion.Default)
        {
        }

        internal ReportApiVersionsAttribute(ApiVersion defaultVersion)
        {
            this.defaultVersion = defaultVersion;
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            var response = actionExecutedContext?.Response;
            var controller = actionExecutedContext?.ActionContext?.ControllerContext?.ControllerDescriptor;
            if (response == null || controller == null) return;
            var versions = ControllerVersions.Of(controller, defaultVersion);
            if (versions.IsNeutral) return;
            Add(response.Headers, "api-supported-versions", versions.Supported);
            Add(response.Headers, "api-deprecated-versions", versions.Deprecated);
        }

        private static void Add(HttpResponseHeaders headers, string name, System.Collections.Generic.IReadOnlyList<ApiVersion> versions)
        {
            if (versions.Count == 0 || headers.Contains(name)) return;
            headers.Add(name, string.Join(", ", versions.Select(v => v.ToString())));
        }
    }
}
