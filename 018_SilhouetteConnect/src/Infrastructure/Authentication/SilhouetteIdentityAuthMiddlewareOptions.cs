/*
 * Authentication options whose only setting is the authentication type name passed to the base
 * constructor.
 */
using Microsoft.Owin.Security;

namespace Silhouette.Connect.Infrastructure.Authentication
{
    public class SilhouetteIdentityAuthMiddlewareOptions:AuthenticationOptions
    {
        public SilhouetteIdentityAuthMiddlewareOptions() : base("galtetec-silhouetteidentity")
        {
        }
    }
}
