// Stand-in for Microsoft.Owin (package not served): runs a branch for requests under a path prefix,
// with the prefix moved from owin.RequestPath to owin.RequestPathBase while it runs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Owin.Mapping
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public class MapMiddleware : OwinMiddleware
    {
        private readonly AppFunc branch;
        private readonly PathString pathMatch;

        public MapMiddleware(OwinMiddleware next, AppFunc branch, PathString pathMatch)
            : base(next)
        {
            this.branch = branch ?? throw new ArgumentNullException(nameof(branch));
            this.pathMatch = pathMatch;
        }

        public override async Task Invoke(IOwinContext context)
        {
            var path = context.Request.Path;
            if (!path.StartsWithSegments(pathMatch, out var remaining))
            {
                await Next.Invoke(context);
                return;
            }
            var pathBase = context.Request.PathBase;
            context.Request.PathBase = pathBase + pathMatch;
            context.Request.Path = remaining;
            try
            {
                await branch(context.Environment);
            }
            finally
            {
                context.Request.PathBase = pathBase;
                context.Request.Path = path;
            }
        }
    }
}
