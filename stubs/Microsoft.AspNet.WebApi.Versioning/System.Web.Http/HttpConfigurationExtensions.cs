// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): the setup calls on
// HttpConfiguration. AddApiVersioning puts the version-aware controller selector in place of Web
// API's own (which it hands on to); AddVersionedApiExplorer makes the versioned explorer the
// configuration's IApiExplorer.
using System;
using System.Web.Http.Description;
using System.Web.Http.Dispatcher;
using Microsoft.Web.Http.Description;
using Microsoft.Web.Http.Versioning;

namespace System.Web.Http
{
    public static class HttpConfigurationExtensions
    {
        public static void AddApiVersioning(this HttpConfiguration configuration)
        {
            AddApiVersioning(configuration, _ => { });
        }

        public static void AddApiVersioning(this HttpConfiguration configuration, Action<ApiVersioningOptions> setupAction)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (setupAction == null) throw new ArgumentNullException(nameof(setupAction));
            var options = new ApiVersioningOptions();
            setupAction(options);
            configuration.Properties[typeof(ApiVersioningOptions)] = options;
            // Unlike the library, which also puts its own action selector in place of Web API's,
            // this stub replaces only the controller selector.
            var inner = configuration.Services.GetHttpControllerSelector() ?? new DefaultHttpControllerSelector(configuration);
            configuration.Services.Replace(typeof(IHttpControllerSelector), new ApiVersionControllerSelector(inner, options, configuration));
            if (options.ReportApiVersions)
            {
                configuration.Filters.Add(new ReportApiVersionsAttribute(options.DefaultApiVersion));
            }
        }

        public static VersionedApiExplorer AddVersionedApiExplorer(this HttpConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            var explorer = new VersionedApiExplorer(configuration);
            configuration.Services.Replace(typeof(IApiExplorer), explorer);
            return explorer;
        }
    }
}
