// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): the versions a controller
// declares with [ApiVersion] ([ApiVersionNeutral] controllers declare none and take any).
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Controllers;

namespace Microsoft.Web.Http.Versioning
{
    internal sealed class ControllerVersions
    {
        private ControllerVersions(bool isNeutral, IReadOnlyList<ApiVersion> supported, IReadOnlyList<ApiVersion> deprecated)
        {
            IsNeutral = isNeutral;
            Supported = supported;
            Deprecated = deprecated;
        }

        public bool IsNeutral { get; }

        public IReadOnlyList<ApiVersion> Supported { get; }

        public IReadOnlyList<ApiVersion> Deprecated { get; }

        public IEnumerable<ApiVersion> All => Supported.Concat(Deprecated);

        /// <summary>A controller that declares no version implements <paramref name="defaultVersion"/>.</summary>
        public static ControllerVersions Of(HttpControllerDescriptor controller, ApiVersion defaultVersion)
        {
            if (controller.ControllerType.GetCustomAttributes(typeof(ApiVersionNeutralAttribute), true).Length > 0)
            {
                return new ControllerVersions(true, new ApiVersion[0], new ApiVersion[0]);
            }
            var attributes = controller.ControllerType.GetCustomAttributes(typeof(ApiVersionAttribute), false).Cast<ApiVersionAttribute>().ToList();
            var supported = attributes.Where(a => !a.Deprecated).SelectMany(a => a.Versions).Distinct().OrderBy(v => v).ToList();
            var deprecated = attributes.Where(a => a.Deprecated).SelectMany(a => a.Versions).Distinct().Except(supported).OrderBy(v => v).ToList();
            if (attributes.Count == 0) supported.Add(defaultVersion ?? ApiVersion.Default);
            return new ControllerVersions(false, supported, deprecated);
        }

        public bool Accepts(ApiVersion version)
        {
            return IsNeutral || (version != null && All.Contains(version));
        }
    }
}
