using System;

namespace Silhouette.Email
{
    /// <summary>
    /// Encapsulates an email PDF file attachment.
    /// </summary>
    public class EmailPdfFileAttachment
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="EmailPdfFileAttachment"/> class.
        /// </summary>
        /// <param name="fileName">
        /// The name of the file.
        /// </param>
        /// <param name="filePath">
        /// The path of the file.
        /// </param>
        public EmailPdfFileAttachment(string fileName, string filePath)
        {
            // Empty strings are rejected too, not only null, but both throw ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // File existence is not checked here; EmailSender checks it at send time and skips
            // missing files.
            this.FileName = fileName;
            this.FilePath = filePath;
        }

        /// <summary>
        /// Gets the file path of the PDF file.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Gets the name of the file to display to the end user.
        /// </summary>
        public string FileName { get; }
    }
}
