// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): the API descriptions of
// one API version.
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Web.Http.Description
{
    public class ApiDescriptionGroup
    {
        public ApiDescriptionGroup(ApiVersion apiVersion)
        {
            ApiVersion = apiVersion;
            Name = "v" + apiVersion;
        }

        public ApiVersion ApiVersion { get; }

        public string Name { get; set; }

        /// <summary>True when every description in the group is deprecated.</summary>
        public bool IsDeprecated => ApiDescriptions.Count > 0 && ApiDescriptions.All(d => d.IsDeprecated);

        public Collection<VersionedApiDescription> ApiDescriptions { get; } = new Collection<VersionedApiDescription>();
    }
}
