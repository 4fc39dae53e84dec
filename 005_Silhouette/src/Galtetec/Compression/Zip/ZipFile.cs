namespace Galtetec.Compression.Zip
{
    using System;
    using System.IO;

    /// <summary>
    /// A zip archive that entries are added to from streams and that is then saved, to a stream or to the file it was
    /// created for. The archive work is done by DotNetZip.
    /// </summary>
    public class ZipFile : IDisposable
    {
        private readonly Ionic.Zip.ZipFile zip;

        /// <summary>A new, empty archive, to be saved with <see cref="Save(Stream)"/>.</summary>
        public ZipFile()
        {
            this.zip = new Ionic.Zip.ZipFile();
        }

        /// <summary>The archive in the named file (a new, empty one when the file does not exist yet), saved there by <see cref="Save()"/>.</summary>
        public ZipFile(string fileName)
        {
            this.zip = new Ionic.Zip.ZipFile(fileName);
        }

        /// <summary>
        /// Adds an entry named <paramref name="fileName"/> in the folder <paramref name="directory"/> ("" for the root) holding the
        /// stream's content from its current position. The stream is read when the archive is saved, so it must stay open until then.
        /// </summary>
        public void AddFileStream(string fileName, string directory, Stream stream)
        {
            string entryName = string.IsNullOrEmpty(directory)
                ? fileName
                : directory.Replace('\\', '/').TrimEnd('/') + "/" + fileName;
            this.zip.AddEntry(entryName, stream);
        }

        /// <summary>Writes the archive to the file it was created for.</summary>
        public void Save()
        {
            this.zip.Save();
        }

        /// <summary>Writes the archive to the stream.</summary>
        public void Save(Stream output)
        {
            this.zip.Save(output);
        }

        public void Dispose()
        {
            this.zip.Dispose();
        }
    }
}
