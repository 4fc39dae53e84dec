namespace Galtetec.Compression.Zip
{
    /// <summary>
    /// An enum that specifies the source of the ZipEntry.
    /// </summary>
    internal enum EntrySource
    {
        /// <summary> The default value of <c>EntrySource</c>.</summary>
        None,
        /// <summary> Entry was instantiated by calling FileSystem.AddFile() or a related method. </summary>
        Filesystem,
        /// <summary> Entry was instantiated via ZipFile.Read(). </summary>
        Zipfile,
        /// <summary> Entry was instantiated by calling ZipFile.AddEntry() or a related method. </summary>
        Stream,
    }
}
