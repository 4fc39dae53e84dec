// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): marks a controller that
// answers any API version, or none.
using System;

namespace Microsoft.Web.Http
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ApiVersionNeutralAttribute : Attribute
    {
    }
}
