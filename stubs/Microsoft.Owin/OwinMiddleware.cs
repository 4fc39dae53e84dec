// Stand-in for Microsoft.Owin (package not served): the base class of OWIN middleware that takes the
// next component in its constructor, as SilhouetteIdentityAuthMiddleware and
// SilhouetteAuthorizationMiddleware do.
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }
}
