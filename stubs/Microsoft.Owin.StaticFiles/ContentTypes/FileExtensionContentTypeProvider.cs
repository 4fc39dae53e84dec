// Stand-in for Microsoft.Owin.StaticFiles (package not served): Content-Type by file extension, from
// an editable table of the usual web types (Startup adds ".json").
using System;
using System.Collections.Generic;

namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    public class FileExtensionContentTypeProvider : IContentTypeProvider
    {
        /// <summary>
        /// This table holds only a few dozen extensions, far fewer than the library's, so many
        /// types it knows give false here.
        /// </summary>
        public FileExtensionContentTypeProvider()
            : this(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".htm", "text/html" },
                { ".html", "text/html" },
                { ".css", "text/css" },
                { ".js", "application/javascript" },
                { ".map", "text/plain" },
                { ".txt", "text/plain" },
                { ".xml", "text/xml" },
                { ".csv", "application/octet-stream" },
                { ".pdf", "application/pdf" },
                { ".zip", "application/x-zip-compressed" },
                { ".png", "image/png" },
                { ".jpg", "image/jpeg" },
                { ".jpeg", "image/jpeg" },
                { ".gif", "image/gif" },
                { ".bmp", "image/bmp" },
                { ".ico", "image/x-icon" },
                { ".svg", "image/svg+xml" },
                { ".tif", "image/tiff" },
                { ".tiff", "image/tiff" },
                { ".woff", "application/font-woff" },
                { ".woff2", "font/woff2" },
                { ".ttf", "application/octet-stream" },
                { ".otf", "font/otf" },
                { ".eot", "application/vnd.ms-fontobject" },
                { ".mp3", "audio/mpeg" },
                { ".wav", "audio/wav" },
                { ".mp4", "video/mp4" },
                { ".webm", "video/webm" },
                { ".appcache", "text/cache-manifest" },
                { ".manifest", "application/x-ms-manifest" },
            })
        {
        }

        public FileExtensionContentTypeProvider(IDictionary<string, string> mapping)
        {
            Mappings = mapping ?? throw new ArgumentNullException(nameof(mapping));
        }

        public IDictionary<string, string> Mappings { get; }

        public bool TryGetContentType(string subpath, out string contentType)
        {
            var dot = subpath?.LastIndexOf('.') ?? -1;
            if (dot >= 0 && subpath.IndexOf('/', dot) < 0 && Mappings.TryGetValue(subpath.Substring(dot), out contentType))
            {
                return true;
            }
            contentType = null;
            return false;
        }
    }
}
