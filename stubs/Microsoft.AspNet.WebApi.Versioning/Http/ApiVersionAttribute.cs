// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): the API version(s) a
// controller implements, as in [ApiVersion("4.0")].
using System;
using System.Collections.Generic;

namespace Microsoft.Web.Http
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(string version)
        {
            Versions = new[] { ApiVersion.Parse(version) };
        }

        public IReadOnlyList<ApiVersion> Versions { get; }

        /// <summary>The version still works but is reported as deprecated.</summary>
        public bool Deprecated { get; set; }
    }
}
