using System.Threading.Tasks;
using Microsoft.Owin;

namespace Silhouette.Api.Authorization
{
    /// <summary>
    /// Lets a request with an authenticated user on to the rest of the pipeline and answers any
    /// other request with 401.
    /// </summary>
    public partial class SilhouetteAuthorizationMiddleware
    {
        public override Task Invoke(IOwinContext context)
        {
            if (context.Request.User?.Identity?.IsAuthenticated == true)
            {
                return Next.Invoke(context);
            }

            Log.Debug($"Refused an unauthenticated request to {context.Request.Path}");
            context.Response.StatusCode = 401;
            return Task.CompletedTask;
        }
    }
}
