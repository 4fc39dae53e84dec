// Stand-in for Microsoft.Owin.Security (package not served): the base of an authentication
// middleware's options (SilhouetteIdentityAuthMiddlewareOptions).
using System;

namespace Microsoft.Owin.Security
{
    public abstract class AuthenticationOptions
    {
        protected AuthenticationOptions(string authenticationType)
        {
            AuthenticationType = authenticationType;
            AuthenticationMode = AuthenticationMode.Active;
        }

        public string AuthenticationType { get; set; }

        /// <summary>Active: the middleware authenticates every request as it passes.</summary>
        public AuthenticationMode AuthenticationMode { get; set; }
    }
}
