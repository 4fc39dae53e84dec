using System.IO;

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
}
