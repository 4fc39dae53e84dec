// Stand-in for Microsoft.Owin.StaticFiles (package not served): what OnPrepareResponse is given.
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileResponseContext
    {
        public IOwinContext OwinContext { get; internal set; }

        public IFileInfo File { get; internal set; }
    }
}
