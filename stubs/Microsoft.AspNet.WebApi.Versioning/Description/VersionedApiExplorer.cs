// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): Web API's own ApiExplorer
// descriptions, grouped by the API versions their controllers declare (a version-neutral
// controller's descriptions stand in every group). Built once, on first use.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http.Versioning;

namespace Microsoft.Web.Http.Description
{
    public class VersionedApiExplorer : IApiExplorer
    {
        private readonly HttpConfiguration configuration;
        private readonly Lazy<ApiDescriptionGroupCollection> apiDescriptions;

        public VersionedApiExplorer(HttpConfiguration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            apiDescriptions = new Lazy<ApiDescriptionGroupCollection>(ExploreApiDescriptions);
        }

        public ApiDescriptionGroupCollection ApiDescriptions => apiDescriptions.Value;

        Collection<ApiDescription> IApiExplorer.ApiDescriptions =>
            new Collection<ApiDescription>(ApiDescriptions.SelectMany(g => g.ApiDescriptions).Cast<ApiDescription>().ToList());

        protected virtual ApiDescriptionGroupCollection ExploreApiDescriptions()
        {
            var options = configuration.Properties.TryGetValue(typeof(ApiVersioningOptions), out var value) ? value as ApiVersioningOptions : null;
            var defaultVersion = options?.DefaultApiVersion ?? ApiVersion.Default;
            var descriptions = new ApiExplorer(configuration).ApiDescriptions
                .Select(d => new { Description = d, Versions = ControllerVersions.Of(d.ActionDescriptor.ControllerDescriptor, defaultVersion) })
                .ToList();
            var groups = new ApiDescriptionGroupCollection();
            foreach (var version in descriptions.SelectMany(d => d.Versions.All).Distinct().OrderBy(v => v))
            {
                var group = groups.GetOrAdd(version);
                foreach (var description in descriptions.Where(d => d.Versions.Accepts(version)))
                {
                    group.ApiDescriptions.Add(new VersionedApiDescription(description.Description, version, description.Versions.Deprecated.Contains(version)));
                }
            }
            return groups;
        }
    }
}
