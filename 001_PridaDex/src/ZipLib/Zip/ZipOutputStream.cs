using System.IO;

namespace PridaDex.ZipLib.Zip
{
    /// <summary>
    /// Writes a zip archive; the work is handed on to SharpZipLib's ZipOutputStream.
    /// </summary>
    public class ZipOutputStream : ICSharpCode.SharpZipLib.Zip.ZipOutputStream
    {
        public ZipOutputStream(Stream baseOutputStream)
            : base(baseOutputStream)
        {
        }
    }
}
