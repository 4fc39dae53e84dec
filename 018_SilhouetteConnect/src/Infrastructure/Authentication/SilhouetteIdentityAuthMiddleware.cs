/*
 * OWIN authentication middleware that creates a new SilhouetteIdentityAuthHandler for each
 * request. The handler does the token and identity checks.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Infrastructure;

namespace Silhouette.Connect.Infrastructure.Authentication
{
    public class SilhouetteIdentityAuthMiddleware : AuthenticationMiddleware<SilhouetteIdentityAuthMiddlewareOptions>
    {
        public SilhouetteIdentityAuthMiddleware(OwinMiddleware next, SilhouetteIdentityAuthMiddlewareOptions options)
            :base(next,options)
        {
        }

        /// <summary>
        /// Katana calls this once per request, so the handler holds no state from one request to
        /// the next.
        /// </summary>
        protected override AuthenticationHandler<SilhouetteIdentityAuthMiddlewareOptions> CreateHandler()
        {
            return new SilhouetteIdentityAuthHandler();
        }
    }
}
