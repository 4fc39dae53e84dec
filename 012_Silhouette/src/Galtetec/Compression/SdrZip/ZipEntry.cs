using System.IO;

namespace Galtetec.Compression.SdrZip
{
    /// <summary>
    /// Every member reads or writes the wrapped DotNetZip entry.
    /// </summary>
    public class ZipEntry
    {
        private readonly Ionic.Zip.ZipEntry entry;

        internal ZipEntry(Ionic.Zip.ZipEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>Name within the archive, folders separated by '/'.</summary>
        public string FileName => entry.FileName;

        /// <summary>Zip compression method: 0 stores, 8 deflates.</summary>
        public short CompressionMethod
        {
            // Enum casts don't validate, so any value passes through unchecked.
            get { return (short)entry.CompressionMethod; }
            set { entry.CompressionMethod = (Ionic.Zip.CompressionMethod)value; }
        }

        /// <summary>When true, the entry is stored without compression.</summary>
        public bool ForceNoCompression
        {
            get { return entry.CompressionLevel == Ionic.Zlib.CompressionLevel.None; }
            set
            {
                // Setting false changes nothing: method and level stay as they were. The getter
                // looks at the level only.
                if (value)
                {
                    entry.CompressionMethod = Ionic.Zip.CompressionMethod.None;
                    entry.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                }
            }
        }

        public void Extract(Stream outputStream)
        {
            entry.Extract(outputStream);
        }
    }
}
