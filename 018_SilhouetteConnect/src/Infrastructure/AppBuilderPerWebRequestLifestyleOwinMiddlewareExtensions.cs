using Owin;

namespace Silhouette.Connect.Infrastructure
{
    /// <summary>
    /// Owin app builder extension methods for <see cref="PerWebRequestLifestyleOwinMiddleware"/>.
    /// </summary>
    public static class AppBuilderPerWebRequestLifestyleOwinMiddlewareExtensions
    {
        /// <summary>
        /// Provides <see cref="ILifetimeScope"/> behaviour based on owin request scope. The intention is to parent
        /// it with a scope provided by a <c>AccessorBasedLifetimeScopeAccessoryProvider</c>.
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static IAppBuilder UsePerWebRequestLifestyleOwinMiddleware(this IAppBuilder app)
        {
            // OWIN constructs the middleware from its type and passes the next component to its
            // constructor.
            return app.Use(typeof(PerWebRequestLifestyleOwinMiddleware));
        }
    }
}
