namespace Silhouette.Common.Sync
{
    using System;

    /// <summary>
    /// A file to download from the server during synchronisation, and where to put it.
    /// </summary>
    public class FileDownloadDetails
    {
        /// <param name="type">What the file is.</param>
        /// <param name="fileUrl">The file's address on the server, relative to the download base address.</param>
        /// <param name="localFilename">The path the file is saved to.</param>
        /// <param name="id">The id of the record the file belongs to (the image capture for an image), if any.</param>
        public FileDownloadDetails(FileTransferType type, string fileUrl, string localFilename, Guid? id = null)
        {
            this.Type = type;
            this.FileUrl = fileUrl;
            this.LocalFilename = localFilename;
            this.Id = id;
        }

        public FileTransferType Type { get; }

        public string FileUrl { get; }

        public string LocalFilename { get; }

        public Guid? Id { get; }
    }
}
