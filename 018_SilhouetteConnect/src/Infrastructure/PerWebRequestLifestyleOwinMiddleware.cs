using System.Threading.Tasks;
using Castle.MicroKernel.Lifestyle.Scoped;
using Microsoft.Owin;

namespace Silhouette.Connect.Infrastructure
{
    /// <summary>
    /// Gives each OWIN request its own <see cref="OwinRequestScopeContext"/> and, through
    /// <see cref="OwinWebRequestScopeAccessor"/>, its own Windsor lifetime scope, which is disposed when the
    /// request ends.
    /// </summary>
    public class PerWebRequestLifestyleOwinMiddleware : OwinMiddleware
    {
        private const string ScopeKey = "castle.per-web-request-lifetime-scope";

        public PerWebRequestLifestyleOwinMiddleware(OwinMiddleware next)
            : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            var requestContext = new OwinRequestScopeContext();
            OwinRequestScopeContext.Current = requestContext;
            try
            {
                await Next.Invoke(context);
            }
            finally
            {
                // The scope is taken from this request's own context, since the call context may
                // not flow back here.
                (Yield(requestContext))?.Dispose();
                requestContext.EndRequest();
            }
        }

        /// <summary>
        /// The scope of the current request, made on first use.
        /// </summary>
        public static ILifetimeScope GetScope()
        {
            var items = OwinRequestScopeContext.Current.Items;
            if (!items.TryGetValue(ScopeKey, out object scope))
            {
                scope = new DefaultLifetimeScope();
                items[ScopeKey] = scope;
            }

            return (ILifetimeScope)scope;
        }

        /// <summary>
        /// Takes the current request's scope away from it, leaving its disposal to the caller; null when there is
        /// none.
        /// </summary>
        public static ILifetimeScope YieldScope()
        {
            return Yield(OwinRequestScopeContext.Current);
        }

        private static ILifetimeScope Yield(IOwinRequestScopeContext requestContext)
        {
            if (requestContext.Items.TryGetValue(ScopeKey, out object scope))
            {
                requestContext.Items.Remove(ScopeKey);
                return (ILifetimeScope)scope;
            }

            return null;
        }
    }
}
