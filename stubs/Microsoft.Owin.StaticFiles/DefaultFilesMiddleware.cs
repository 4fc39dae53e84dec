// Stand-in for Microsoft.Owin.StaticFiles (package not served): a GET or HEAD of a directory that
// holds a default file is rewritten to that file (a directory path without its trailing '/' is
// redirected to it first, so relative links resolve); everything goes on to the next middleware.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles
{
    public class DefaultFilesMiddleware : OwinMiddleware
    {
        private readonly DefaultFilesOptions options;
        private readonly IFileSystem fileSystem;

        public DefaultFilesMiddleware(OwinMiddleware next, DefaultFilesOptions options)
            : base(next)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            fileSystem = options.FileSystem ?? new PhysicalFileSystem(".");
        }

        public override Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            if ((request.Method == "GET" || request.Method == "HEAD")
                && request.Path.StartsWithSegments(options.RequestPath, out var subpath)
                && fileSystem.TryGetDirectoryContents(subpath.Value, out var contents))
            {
                var defaultFile = options.DefaultFileNames
                    .Select(name => contents.FirstOrDefault(file => !file.IsDirectory && string.Equals(file.Name, name, StringComparison.OrdinalIgnoreCase)))
                    .FirstOrDefault(file => file != null);
                if (defaultFile != null)
                {
                    if (!request.Path.Value.EndsWith("/", StringComparison.Ordinal))
                    {
                        context.Response.StatusCode = 301;
                        context.Response.Headers.Set("Location", request.PathBase.ToUriComponent() + request.Path.ToUriComponent() + "/" + request.QueryString.ToUriComponent());
                        return Task.FromResult(0);
                    }
                    request.Path = new PathString(request.Path.Value + defaultFile.Name);
                }
            }
            return Next.Invoke(context);
        }
    }
}
