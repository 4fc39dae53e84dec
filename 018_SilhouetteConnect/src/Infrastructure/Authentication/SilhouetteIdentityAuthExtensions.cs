/*
 * Extension method that adds the Silhouette identity authentication middleware to an OWIN pipeline
 * with a new options object.
 */
using Owin;

namespace Silhouette.Connect.Infrastructure.Authentication
{
    public static class SilhouetteIdentityAuthExtensions
    {
        public static IAppBuilder UseSilhouetteIdentityAuthAuthentication(this IAppBuilder app)
        {
            return app.Use<SilhouetteIdentityAuthMiddleware>(new SilhouetteIdentityAuthMiddlewareOptions());
        }
    }
}
