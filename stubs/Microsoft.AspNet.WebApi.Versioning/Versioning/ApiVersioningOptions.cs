// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): the options that
// AddApiVersioning takes.
namespace Microsoft.Web.Http.Versioning
{
    public class ApiVersioningOptions
    {
        /// <summary>Adds api-supported-versions / api-deprecated-versions headers to versioned responses.</summary>
        public bool ReportApiVersions { get; set; }

        /// <summary>A request without a version is taken as <see cref="DefaultApiVersion"/> instead of refused.</summary>
        public bool AssumeDefaultVersionWhenUnspecified { get; set; }

        /// <summary>The version of controllers that declare none, and the assumed version.</summary>
        public ApiVersion DefaultApiVersion { get; set; } = ApiVersion.Default;

        public IErrorResponseProvider ErrorResponses { get; set; } = new DefaultErrorResponseProvider();
    }
}
