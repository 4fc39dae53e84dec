// Stand-in for Microsoft.Owin.Host.SystemWeb (package not served): HttpContext.GetOwinContext, which
// ClaimsPrincipalExtensions calls. It reads the OWIN environment that an IIS-integrated OWIN host
// keeps in HttpContext.Items["owin.Environment"]; the program's HttpListener host keeps none there.
using System.Collections.Generic;
using Microsoft.Owin;

namespace System.Web
{
    public static class HttpContextExtensions
    {
        private const string OwinEnvironmentKey = "owin.Environment";

        public static IOwinContext GetOwinContext(this HttpContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (context.Items[OwinEnvironmentKey] is IDictionary<string, object> environment)
            {
                return new OwinContext(environment);
            }
            throw new InvalidOperationException("No owin.Environment item was found in the context.");
        }
    }
}
