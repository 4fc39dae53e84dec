namespace Galtetec.Compression.Zip
{
    /// <summary>
    /// A delegate for a callback method that provides an opportunity to
    /// approve data re-reading.
    /// </summary>
    /// <param name="uncompressedSize">The uncompressed size of the entry.</param>
    /// <param name="compressedSize">The compressed size of the entry.</param>
    /// <param name="filename">The name of the file.</param>
    /// <returns>True if the data may be re-read.</returns>
    public delegate bool ReReadApprovalCallback(long uncompressedSize, long compressedSize, string filename);

    /// <summary>
    /// A delegate for a callback method that decides whether a file should be compressed.
    /// </summary>
    /// <param name="localFilename">The local name of the file.</param>
    /// <param name="filenameInArchive">The name of the file within the archive.</param>
    /// <returns>True to compress the file, false otherwise.</returns>
    public delegate bool WantCompressionCallback(string localFilename, string filenameInArchive);
}
