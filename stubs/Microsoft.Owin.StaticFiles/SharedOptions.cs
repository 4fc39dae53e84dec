// Stand-in for Microsoft.Owin.StaticFiles (package not served): the file system and request path that
// FileServerOptions shares with the default-file and static-file options it holds.
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles
{
    public class SharedOptions
    {
        public SharedOptions()
        {
            RequestPath = PathString.Empty;
        }

        public IFileSystem FileSystem { get; set; }

        public PathString RequestPath { get; set; }
    }
}
