namespace Silhouette.Common.Util
{
    using System;
    using System.IO;

    /// <summary>
    /// Spreads files over subfolders of a base folder, one subfolder per first character of the file name
    /// (for example Sdrs\F\F8489ce87-....sdr), so no single folder grows too large.
    /// </summary>
    public static class DirectoryUtil
    {
        /// <summary>
        /// Creates the directory when it does not exist yet.
        /// </summary>
        public static void CreateDirectoryIfRequired(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Returns (and creates when required) the subfolder of <paramref name="baseDirectory"/> that holds
        /// <paramref name="fileName"/>.
        /// </summary>
        public static string GetDirectoryFromFilename(string baseDirectory, string fileName)
        {
            if (baseDirectory == null) throw new ArgumentNullException(nameof(baseDirectory));
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("A file name is required.", nameof(fileName));

            string directory = Path.Combine(baseDirectory, char.ToUpperInvariant(Path.GetFileName(fileName)[0]).ToString());
            CreateDirectoryIfRequired(directory);
            return directory;
        }

        /// <summary>
        /// Returns (and creates when required) the subfolder that holds the files named after <paramref name="fileId"/>.
        /// </summary>
        public static string GetDirectoryFromFileId(string baseDirectory, Guid fileId)
        {
            return GetDirectoryFromFilename(baseDirectory, fileId.ToString());
        }
    }
}
