using System;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Lifestyle.Scoped;

namespace Silhouette.Connect.Infrastructure
{
    /// <summary>
    /// Scope accessor for per web request in Owin pipeline.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public class OwinWebRequestScopeAccessor : IScopeAccessor, IDisposable
    {
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposing releases the scope the middleware yields. A null scope means nothing was
            // created, so nothing is disposed.
            ILifetimeScope scope = PerWebRequestLifestyleOwinMiddleware.YieldScope();
            scope?.Dispose();
        }

        /// <summary>
        /// Retrieves current scope. Should never return null. If no scopes are defined should either
        /// throw or initiate a new scope.
        /// </summary>
        /// <param name="context">The context in which scope is needed.</param>
        /// <returns></returns>
        public ILifetimeScope GetScope(CreationContext context)
        {
            // Windsor expects a non-null scope here. This accessor relies entirely on the
            // middleware to supply it.
            return PerWebRequestLifestyleOwinMiddleware.GetScope();
        }
    }
}
