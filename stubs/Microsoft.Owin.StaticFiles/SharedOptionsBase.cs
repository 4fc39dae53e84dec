// Stand-in for Microsoft.Owin.StaticFiles (package not served): options reading FileSystem and
// RequestPath from a SharedOptions.
using System;
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles
{
    public abstract class SharedOptionsBase
    {
        protected SharedOptionsBase(SharedOptions sharedOptions)
        {
            SharedOptions = sharedOptions ?? throw new ArgumentNullException(nameof(sharedOptions));
        }

        protected SharedOptions SharedOptions { get; }

        /// <summary>The path under which the files are served ("" for the site root).</summary>
        public PathString RequestPath
        {
            get => SharedOptions.RequestPath;
            set => SharedOptions.RequestPath = value;
        }

        /// <summary>Where the files come from; the current directory when not set.</summary>
        public IFileSystem FileSystem
        {
            get => SharedOptions.FileSystem;
            set => SharedOptions.FileSystem = value;
        }
    }
}
