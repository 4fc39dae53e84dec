// Stand-in for Microsoft.Owin.StaticFiles (package not served): UseFileServer, as Startup serves
// the web root.
using System;
using Microsoft.Owin.StaticFiles;

namespace Owin
{
    public static class FileServerExtensions
    {
        public static IAppBuilder UseFileServer(this IAppBuilder builder, FileServerOptions options)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (options == null) throw new ArgumentNullException(nameof(options));
            // Unlike Microsoft.Owin.StaticFiles, this stub never adds directory browsing.
            if (options.EnableDefaultFiles)
            {
                builder.Use(typeof(DefaultFilesMiddleware), options.DefaultFilesOptions);
            }
            return builder.Use(typeof(StaticFileMiddleware), options.StaticFileOptions);
        }
    }
}
