namespace PridaDex.ZipLib.Zip
{
    /// <summary>
    /// One entry of a zip archive; the work is handed on to SharpZipLib's ZipEntry.
    /// </summary>
    public class ZipEntry : ICSharpCode.SharpZipLib.Zip.ZipEntry
    {
        public ZipEntry(string name)
            : base(name)
        {
        }
    }
}
