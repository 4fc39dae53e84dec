// Stand-in for Microsoft.Owin.StaticFiles (package not served): options of UseFileServer (static
// files, optionally with default files), sharing one file system and request path.
namespace Microsoft.Owin.StaticFiles
{
    public class FileServerOptions : SharedOptionsBase
    {
        public FileServerOptions()
            : base(new SharedOptions())
        {
            StaticFileOptions = new StaticFileOptions(SharedOptions);
            DefaultFilesOptions = new DefaultFilesOptions(SharedOptions);
        }

        public StaticFileOptions StaticFileOptions { get; }

        public DefaultFilesOptions DefaultFilesOptions { get; }

        /// <summary>Serve a directory's default file (index.html, ...) for the directory's path.</summary>
        public bool EnableDefaultFiles { get; set; }
    }
}
