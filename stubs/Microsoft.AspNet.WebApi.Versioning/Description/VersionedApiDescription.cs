// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): a Web API description
// (method, relative path, action, ...) for one API version.
using System.Web.Http.Description;

namespace Microsoft.Web.Http.Description
{
    public class VersionedApiDescription : ApiDescription
    {
        public VersionedApiDescription()
        {
        }

        internal VersionedApiDescription(ApiDescription description, ApiVersion apiVersion, bool isDeprecated)
        {
            HttpMethod = description.HttpMethod;
            RelativePath = description.RelativePath;
            ActionDescriptor = description.ActionDescriptor;
            Route = description.Route;
            Documentation = description.Documentation;
            foreach (var parameter in description.ParameterDescriptions) ParameterDescriptions.Add(parameter);
            foreach (var formatter in description.SupportedRequestBodyFormatters) SupportedRequestBodyFormatters.Add(formatter);
            foreach (var formatter in description.SupportedResponseFormatters) SupportedResponseFormatters.Add(formatter);
            ApiVersion = apiVersion;
            IsDeprecated = isDeprecated;
            GroupName = "v" + apiVersion;
        }

        public ApiVersion ApiVersion { get; set; }

        public bool IsDeprecated { get; set; }

        public string GroupName { get; set; }
    }
}
