// Stand-in for Microsoft.Owin.FileSystems (package not served): one file or directory of an IFileSystem.
using System;
using System.IO;

namespace Microsoft.Owin.FileSystems
{
    public interface IFileInfo
    {
        long Length { get; }
        string PhysicalPath { get; }
        string Name { get; }
        DateTime LastModified { get; }
        bool IsDirectory { get; }
        Stream CreateReadStream();
    }
}
