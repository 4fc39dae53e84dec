namespace Silhouette.Common.Sync
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Builds the relative addresses that files are downloaded from during synchronisation, of the form
    /// "files/{transfer type number}/{id}", and splits them again.
    /// </summary>
    public static class FileDownloadUrlGenerator
    {
        private const string FilesSegment = "files";

        /// <summary>
        /// The address of an image capture's scan data record.
        /// </summary>
        public static string GetSdrUrl(Guid imageCaptureId)
        {
            return GetUrl(FileTransferType.SDR, imageCaptureId);
        }

        /// <summary>
        /// Splits an address built here, relative or absolute, into its transfer type and id. Returns false for
        /// any other address.
        /// </summary>
        public static bool TrySplitUrl(string url, out FileTransferType type, out string guidString)
        {
            type = FileTransferType.Unknown;
            guidString = null;

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            // Only the path counts: an absolute address's scheme and host, and any query, are dropped.
            string path = url;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri absoluteUri) && absoluteUri.Scheme != Uri.UriSchemeFile)
            {
                path = absoluteUri.AbsolutePath;
            }

            int queryStart = path.IndexOfAny(new[] { '?', '#' });
            if (queryStart >= 0)
            {
                path = path.Substring(0, queryStart);
            }

            string[] segments = path.Trim('/').Split('/');
            if (segments.Length < 3
                || !string.Equals(segments[segments.Length - 3], FilesSegment, StringComparison.OrdinalIgnoreCase)
                || !int.TryParse(segments[segments.Length - 2], NumberStyles.None, CultureInfo.InvariantCulture, out int typeNumber)
                || !Enum.IsDefined(typeof(FileTransferType), typeNumber)
                || !Guid.TryParse(segments[segments.Length - 1], out _))
            {
                return false;
            }

            type = (FileTransferType)typeNumber;
            guidString = segments[segments.Length - 1];
            return true;
        }

        private static string GetUrl(FileTransferType type, Guid id)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", FilesSegment, (int)type, id);
        }
    }
}
