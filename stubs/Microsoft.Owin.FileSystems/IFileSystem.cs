// Stand-in for Microsoft.Owin.FileSystems (package not served): a read-only file system that the
// static file middleware serves from.
using System.Collections.Generic;

namespace Microsoft.Owin.FileSystems
{
    public interface IFileSystem
    {
        /// <summary>The file at <paramref name="subpath"/> ('/'-separated, relative to the root).</summary>
        bool TryGetFileInfo(string subpath, out IFileInfo fileInfo);

        /// <summary>The entries of the directory at <paramref name="subpath"/>.</summary>
        bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents);
    }
}
