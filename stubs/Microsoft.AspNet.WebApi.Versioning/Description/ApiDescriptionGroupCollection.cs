// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): the description groups of
// a VersionedApiExplorer, keyed by API version.
using System.Collections.ObjectModel;

namespace Microsoft.Web.Http.Description
{
    public class ApiDescriptionGroupCollection : KeyedCollection<ApiVersion, ApiDescriptionGroup>
    {
        public ApiDescriptionGroup GetOrAdd(ApiVersion apiVersion)
        {
            if (!Contains(apiVersion)) Add(new ApiDescriptionGroup(apiVersion));
            return this[apiVersion];
        }

        protected override ApiVersion GetKeyForItem(ApiDescriptionGroup item)
        {
            return item.ApiVersion;
        }
    }
}
