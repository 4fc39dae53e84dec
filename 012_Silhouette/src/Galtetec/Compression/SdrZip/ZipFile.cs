using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galtetec.Compression.SdrZip
{
    /// @cond DOCUMENTED_INTERNAL_BY_REQUEST
    internal enum AddOrUpdateAction
    {
        /// <summary>
        /// No explicit values are given, so AddOnly is 0 and is what an unassigned field holds.
        /// Inserting a member above it shifts every number after it.
        /// </summary>
        AddOnly,
        AddOrUpdate
    };

    internal enum EntrySource
    {
        /// <summary>
        /// None is 0, so an entry whose source was never assigned reads as None rather than as a
        /// real source.
        /// </summary>
        None,
        Filesystem,
        Zipfile,
        Stream,
    }

    internal enum CryptoMode
    {
        /// <summary>
        /// There is no neutral member, so a default CryptoMode means Encrypt. Assign the mode
        /// explicitly wherever it matters.
        /// </summary>
        Encrypt,
        Decrypt
    }
    /// @endcond

    /// <summary>
    /// The type of encryption to use.
    /// </summary>
    /// <remarks>
    /// <para>
    ///   The <c>Zip</c> specification allows for multiple different encryption
    ///   mechanisms. This library supports only one - the PKZip 2.0 "weak"
    ///   encryption.
    /// </para>
    ///
    /// <para>
    ///   You probably do not want to use encryption,  even with this library or
    ///   in other situations. Zip encryption is weak.  This library offers
    ///   encryption because it's a standard part of the zip spec, and
    ///   sometimes people do need it.
    /// </para>
    /// </remarks>
    public enum EncryptionAlgorithm
    {
        /// <summary>
        ///   No encryption at all.
        /// </summary>
        None = 0,
        /// <summary>
        /// Traditional or Classic pkzip encryption.
        /// </summary>
        PkzipWeak,
    }

    /// <summary>
    /// An enum for the options when calling ZipFile.UseZip64WhenSaving property.
    /// </summary>
    ///
    /// <remarks>
    ///
    /// <para>
    ///   The <see
    ///   href="http://pkware.com/documents/casestudies/APPNOTE.TXT">PKWare
    ///   ZIP specification</see> barely suggests that ZIP64 is optional, but
    ///   says that it is not necessary when the size of all entries is less than
    ///   4294967295 bytes. For this reason, ZIP64 is optional in <c>DotNetZip</c>.
    /// </para>
    /// </remarks>
    public enum Zip64Option
    {
        /// <summary>
        /// Synonymous with Never. 
        /// </summary>
        Default = 0,

        /// <summary>
        /// Never use ZIP64.
        /// </summary>
        Never = 0,

        /// <summary>
        /// Use ZIP64 extensions when the zip archive is needed to do so.  In
        /// other words, if the zip file would require ZIP64 extensions, then use
        /// them.  This prevents unnecessary use of ZIP64 extensions.
        /// </summary>
        AsNecessary = 1,

        /// <summary>
        /// Always use ZIP64 records.
        /// </summary>
        Always,
    }

    /// <summary>
    ///   A delegate called to approve re-reading an entry, given its sizes and file name.
    /// </summary>
    public delegate bool ReReadApprovalCallback(long uncompressedSize, long compressedSize, string filename);

    /// <summary>
    ///   A delegate called to decide whether a file should be compressed when added to an archive.
    /// </summary>
    public delegate bool WantCompressionCallback(string localFilename, string filenameInArchive);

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
}
