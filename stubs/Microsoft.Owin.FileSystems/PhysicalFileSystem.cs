// Stand-in for Microsoft.Owin.FileSystems (package not served): an IFileSystem over a folder on disk.
// Paths that would leave the root (such as "/../x") are not found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Owin.FileSystems
{
    public class PhysicalFileSystem : IFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            // A relative root resolves against the current directory here; the library resolves it
            // against the application base directory.
            Root = Path.GetFullPath(root);
            if (!Root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) Root += Path.DirectorySeparatorChar;
        }

        public string Root { get; }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            var fullPath = GetFullPath(subpath);
            if (fullPath != null && File.Exists(fullPath))
            {
                fileInfo = new PhysicalFileInfo(new FileInfo(fullPath));
                return true;
            }
            fileInfo = null;
            return false;
        }

        public bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents)
        {
            var fullPath = GetFullPath(subpath);
            if (fullPath != null && Directory.Exists(fullPath))
            {
                contents = new DirectoryInfo(fullPath).EnumerateFileSystemInfos()
                    .Select(info => info is FileInfo file ? (IFileInfo)new PhysicalFileInfo(file) : new PhysicalDirectoryInfo((DirectoryInfo)info))
                    .ToList();
                return true;
            }
            contents = null;
            return false;
        }

        private string GetFullPath(string subpath)
        {
            try
            {
                var relative = (subpath ?? string.Empty).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
                var fullPath = Path.GetFullPath(Path.Combine(Root, relative));
                return (fullPath + Path.DirectorySeparatorChar).StartsWith(Root, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
            {
                return null;
            }
        }

        private class PhysicalFileInfo : IFileInfo
        {
            private readonly FileInfo info;

            public PhysicalFileInfo(FileInfo info)
            {
                this.info = info;
            }

            public long Length => info.Length;

            public string PhysicalPath => info.FullName;

            public string Name => info.Name;

            public DateTime LastModified => info.LastWriteTimeUtc;

            public bool IsDirectory => false;

            public Stream CreateReadStream()
            {
                return new FileStream(info.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 64 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
            }
        }

        private class PhysicalDirectoryInfo : IFileInfo
        {
            private readonly DirectoryInfo info;

            public PhysicalDirectoryInfo(DirectoryInfo info)
            {
                this.info = info;
            }

            public long Length => -1;

            public string PhysicalPath => info.FullName;

            public string Name => info.Name;

            public DateTime LastModified => info.LastWriteTimeUtc;

            public bool IsDirectory => true;

            public Stream CreateReadStream() => null;
        }
    }
}
