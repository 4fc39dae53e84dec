using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galtetec.Compression.SdrZip
{
    /// <summary>
    /// The zip archive an SDR is stored in. The archive format itself is handed on to DotNetZip
    /// (Ionic.Zip); this class keeps the members the SDR code calls.
    /// </summary>
    public class ZipFile : IDisposable
    {
        /// <summary>
        /// Signature that starts every local file header, and so every non-empty zip archive.
        /// </summary>
        private const uint ZipEntrySignature = 0x04034b50;

        private readonly Ionic.Zip.ZipFile zip;
        private readonly List<ZipEntry> entries = new List<ZipEntry>();

        public ZipFile()
        {
            zip = new Ionic.Zip.ZipFile();
        }

        /// <summary>
        /// Opens the archive at fileName when it exists, otherwise starts a new one that Save()
        /// writes there.
        /// </summary>
        public ZipFile(string fileName)
        {
            zip = File.Exists(fileName) ? Ionic.Zip.ZipFile.Read(fileName) : new Ionic.Zip.ZipFile(fileName);
            LoadEntries();
        }

        private ZipFile(Ionic.Zip.ZipFile zip)
        {
            this.zip = zip;
            LoadEntries();
        }

        private void LoadEntries()
        {
            foreach (var e in zip.Entries)
                entries.Add(new ZipEntry(e));
        }

        public static ZipFile Read(Stream stream)
        {
            try
            {
                return new ZipFile(Ionic.Zip.ZipFile.Read(stream));
            }
            catch (Ionic.Zip.ZipException ex)
            {
                throw new BadReadException(ex.Message, ex);
            }
        }

        /// <summary>
        /// True when the four bytes at the start of a file cannot start a zip archive.
        /// </summary>
        public static bool IsFileMarkerInvalid(uint marker)
        {
            return marker != ZipEntrySignature;
        }

        /// <summary>When true, entries added afterwards are stored without compression.</summary>
        public bool ForceNoCompression { get; set; }

        public ICollection<ZipEntry> Entries => entries;

        public List<string> EntryFileNames => entries.Select(e => e.FileName).ToList();

        /// <summary>The entry of that name (a/b.xml), or null.</summary>
        public ZipEntry this[string fileName]
        {
            get
            {
                string name = fileName.Replace('\\', '/');
                return entries.FirstOrDefault(e => string.Equals(e.FileName, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Adds the stream's content as directoryPathInArchive/fileName. The stream is read when the
        /// archive is saved.
        /// </summary>
        public ZipEntry AddFileStream(string fileName, string directoryPathInArchive, Stream stream)
        {
            string name = string.IsNullOrEmpty(directoryPathInArchive)
                ? fileName
                : directoryPathInArchive.Replace('\\', '/').TrimEnd('/') + "/" + fileName;
            var entry = new ZipEntry(zip.AddEntry(name, stream));
            entry.ForceNoCompression = ForceNoCompression;
            entries.Add(entry);
            return entry;
        }

        /// <summary>Writes the content of the named entry to outputStream.</summary>
        public void Extract(string fileName, Stream outputStream)
        {
            var entry = this[fileName];
            if (entry == null)
                throw new ArgumentException($"No entry {fileName} in the archive", nameof(fileName));
            entry.Extract(outputStream);
        }

        public void Save(Stream outputStream)
        {
            zip.Save(outputStream);
        }

        public void Save()
        {
            zip.Save();
        }

        public void Dispose()
        {
            zip.Dispose();
        }
    }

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
            get { return (short)entry.CompressionMethod; }
            set { entry.CompressionMethod = (Ionic.Zip.CompressionMethod)value; }
        }

        /// <summary>When true, the entry is stored without compression.</summary>
        public bool ForceNoCompression
        {
            get { return entry.CompressionLevel == Ionic.Zlib.CompressionLevel.None; }
            set
            {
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

    public class BadReadException : Exception
    {
        public BadReadException()
        {
        }

        public BadReadException(string message) : base(message)
        {
        }

        public BadReadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
