// Stand-in for Microsoft.Owin.StaticFiles (package not served): answers a GET or HEAD for an existing
// file of a known content type with the file (Content-Type, Content-Length, Last-Modified, then
// OnPrepareResponse); any other request goes on to the next middleware.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileMiddleware : OwinMiddleware
    {
        private readonly StaticFileOptions options;
        private readonly IFileSystem fileSystem;

        public StaticFileMiddleware(OwinMiddleware next, StaticFileOptions options)
            : base(next)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            if (options.ContentTypeProvider == null) throw new ArgumentException("No ContentTypeProvider was given.", nameof(options));
            fileSystem = options.FileSystem ?? new PhysicalFileSystem(".");
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            var isGet = request.Method == "GET";
            if (!(isGet || request.Method == "HEAD")
                || !request.Path.StartsWithSegments(options.RequestPath, out var subpath)
                || !options.ContentTypeProvider.TryGetContentType(subpath.Value, out var contentType)
                || !fileSystem.TryGetFileInfo(subpath.Value, out var file)
                || file.IsDirectory)
            {
                await Next.Invoke(context);
                return;
            }
            // Unlike Microsoft.Owin.StaticFiles, this stub sends no ETag and ignores
            // If-Modified-Since, If-None-Match and Range, so it always answers 200 with the whole
            // file.
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = contentType;
            response.ContentLength = file.Length;
            var lastModified = file.LastModified.ToUniversalTime();
            response.Headers.Set("Last-Modified", new DateTime(lastModified.Ticks - lastModified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc).ToString("r", CultureInfo.InvariantCulture));
            options.OnPrepareResponse(new StaticFileResponseContext { OwinContext = context, File = file });
            if (!isGet) return;
            using (var stream = file.CreateReadStream())
            {
                await stream.CopyToAsync(response.Body, 64 * 1024, request.CallCancelled);
            }
        }
    }
}
