// Stand-in for Microsoft.Owin.StaticFiles (package not served): which files stand for a directory.
using System.Collections.Generic;

namespace Microsoft.Owin.StaticFiles
{
    public class DefaultFilesOptions : SharedOptionsBase
    {
        public DefaultFilesOptions()
            : this(new SharedOptions())
        {
        }

        public DefaultFilesOptions(SharedOptions sharedOptions)
            : base(sharedOptions)
        {
            DefaultFileNames = new List<string> { "default.htm", "default.html", "index.htm", "index.html" };
        }

        /// <summary>Looked for in this order.</summary>
        public IList<string> DefaultFileNames { get; set; }
    }
}
