namespace Silhouette.Common.Sync
{
    /// <summary>
    /// A local file to upload to the server during synchronisation, and the name it gets there.
    /// </summary>
    public class FileUploadDetails
    {
        /// <param name="serverFilename">The file's name on the server.</param>
        /// <param name="localFilename">The path of the local file.</param>
        /// <param name="type">What the file is.</param>
        public FileUploadDetails(string serverFilename, string localFilename, FileTransferType type)
        {
            this.ServerFilename = serverFilename;
            this.LocalFilename = localFilename;
            this.Type = type;
            this.FailSyncronisationIfTransferFails = true;
        }

        public string ServerFilename { get; }

        public string LocalFilename { get; }

        public FileTransferType Type { get; }

        /// <summary>Whether the local file is deleted once the server has it. False unless set.</summary>
        public bool DeleteFileAfterSuccessfullTransfer { get; set; }

        /// <summary>Whether a failed upload of this file fails the synchronisation. True unless set.</summary>
        public bool FailSyncronisationIfTransferFails { get; set; }
    }
}
