// Stand-in for Microsoft.Owin (package not served): IAppBuilder.Map, the path branch Startup uses for "/api".
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Mapping;

namespace Owin
{
    public static class MapExtensions
    {
        public static IAppBuilder Map(this IAppBuilder app, string pathMatch, Action<IAppBuilder> configuration)
        {
            return Map(app, new PathString(pathMatch), configuration);
        }

        /// <summary>
        /// Requests whose path starts with <paramref name="pathMatch"/> (at a segment boundary) go to the
        /// branch that <paramref name="configuration"/> builds, and never back to the main pipeline.
        /// </summary>
        public static IAppBuilder Map(this IAppBuilder app, PathString pathMatch, Action<IAppBuilder> configuration)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (pathMatch.HasValue && pathMatch.Value.EndsWith("/", StringComparison.Ordinal))
            {
                throw new ArgumentException("The path must not end with a '/'", nameof(pathMatch));
            }
            var branchBuilder = app.New();
            configuration(branchBuilder);
            var branch = (Func<IDictionary<string, object>, Task>)branchBuilder.Build(typeof(Func<IDictionary<string, object>, Task>));
            return app.Use(typeof(MapMiddleware), branch, pathMatch);
        }
    }
}
