// Stand-in for Microsoft.Owin (package not served): the typed Use helper on IAppBuilder, as
// UseSilhouetteIdentityAuthAuthentication calls it.
using System;

namespace Owin
{
    public static class AppBuilderUseExtensions
    {
        /// <summary>Adds middleware of type <typeparamref name="T"/>, built with the next component and <paramref name="args"/>.</summary>
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            return app.Use(typeof(T), args);
        }
    }
}
