using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Silhouette.Common
{
    /// <summary>
    /// Static helpers for temp paths, hashing, sizes and file names; the temp path is shared
    /// process-wide state.
    /// </summary>
    public static class FileUtil
    {
        private static string temporaryFilePath;

        /// <summary>
        /// Defaults to the system temp path; callers may point it elsewhere through the setter.
        /// </summary>
        static FileUtil()
        {
            TemporaryFilePath = Path.GetTempPath();
        }

        public enum FileSizeType
        {
            Automatic,
            Bytes,
            KiloBytes,
            MegaBytes,
            GigaBytes
        }

        public static string TemporaryFilePath
        {
            // The directory is recreated on every read, so a ClearTemporaryFiles call does not
            // leave later callers without a folder.
            get
            {
                if (!string.IsNullOrEmpty(temporaryFilePath) && !Directory.Exists(temporaryFilePath))
                {
                    Directory.CreateDirectory(temporaryFilePath);
                }

                return temporaryFilePath;
            }

            set { temporaryFilePath = value; }
        }

        /// <summary>
        /// Returns the SHA-256 of the file as 64 lowercase hex characters with no separators.
        /// </summary>
        public static string CalculateSHA256HashOfFileContents(string filename)
        {
            // Whitespace-only names are rejected with ArgumentNullException as well as null and
            // empty ones.
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException("filename");
            }

            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("The file does not exist", filename);
            }

            using (var fileStream = File.OpenRead(filename))
            {
                using (var sha = SHA256.Create())
                {
                    byte[] hashBytes = sha.ComputeHash(fileStream);
                    // BitConverter yields pairs joined by dashes, such as "AB-01", which the next
                    // two steps turn into "ab01".
                    string hash = BitConverter.ToString(hashBytes);
                    hash = hash.Replace("-", string.Empty);
                    hash = hash.ToLowerInvariant();
                    return hash;
                }
            }
        }

        /// <summary>
        /// Deletes the whole temp directory recursively and swallows every failure, so files in use
        /// simply remain; while the path is still the system temp directory nothing is deleted, as
        /// other applications' files live there.
        /// </summary>
        public static void ClearTemporaryFiles()
        {
            try
            {
                if (string.Equals(Path.GetFullPath(TemporaryFilePath).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                Directory.Delete(TemporaryFilePath, true);
            }
            catch
            {
            }
        }

        public static string GetTempFileName(string filename)
        {
            return Path.Combine(TemporaryFilePath, filename);
        }

        /// <summary>
        /// Loops until the GUID-based name is unused, so the returned path does not exist at the
        /// time of the check.
        /// </summary>
        public static string GetTempFileName()
        {
            string result;

            do
            {
                result = GetTempFileName(string.Format("{0}.tmp", Guid.NewGuid()));
            }
            while (File.Exists(result));

            return result;
        }

        /// <summary>
        /// Returns 0 for a missing file; the cast truncates lengths above int.MaxValue, about 2 GB.
        /// </summary>
        public static int GetFileSize(string filePath)
        {
            var size = 0;
            if (File.Exists(filePath))
            {
                var fileInfo = new FileInfo(filePath);
                size = (int)fileInfo.Length;
            }

            return size;
        }

        /// <summary>
        /// This method returns the size of the directory which is passed in as an argument of type string.
        /// It evaluates the size of each individual file irrespective of whether a file is accessible or not.
        ///
        /// It is a recursive method where-in the size of all the files is evaluated along with the size of all the sub-directories.
        /// </summary>
        public static long GetDirectorySize(string directoryPath)
        {
            var directory = new DirectoryInfo(directoryPath);
            return GetDirectorySize(directory);
        }

        /// <summary>
        /// This method returns the size of the directory which is passed in as an argument of type DirectoryInfo.
        /// It evaluates the size of each individual file irrespective of whether a file is accessible or not.
        ///
        /// It is a recursive method where-in the size of all the files is evaluated along with the size of all the sub-directories.
        /// </summary>
        public static long GetDirectorySize(DirectoryInfo d)
        {
            long size = 0;
            FileInfo[] fis = d.GetFiles();

            // iterate through each individual file
            // evaluate the size of the file adding up the total size
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }
            DirectoryInfo[] directories = d.GetDirectories();

            // recursively evaluate if a directory is a part of this current directory
            // if a directory is found it is passed on to this function to evaluate the size of the subdirectory and its files
            // otherwise files contribute to the size of the current directory
            foreach (DirectoryInfo di in directories)
            {
                size += GetDirectorySize(di);
            }
            return size;
        }

        /// <summary>
        /// This method determines whether a directory is writeable by trying to create a dummy subdirectory in it,
        /// rather than relying only on permissions models.
        /// </summary>
        public static bool DirectoryIsWritable(string directory)
        {
            // Stays true unless a known IOException occurs, which decides whether the finally
            // block removes the test directory.
            var allTestsRun = true;

            var dirInfo = new DirectoryInfo(directory);
            var testDirectoryName = "dummydirectory";
            var testDirectoryPath = Path.Combine(directory, testDirectoryName);

            try
            {
                // Writability is proven by really creating a subdirectory, not by reading the
                // access rules.
                dirInfo.CreateSubdirectory(testDirectoryName);
                return true;
            }
            catch (IOException e)
            {
                var hResult = e.HResult;

                // HRESULT for a sharing violation; the directory is treated as not writable and
                // left alone.
                const int sharing_violation = unchecked((int)0x80070020);
                // On this HRESULT a leftover dummy directory is removed before reporting not
                // writable.
                const int io_error = unchecked((int)0x80131620);

                if (hResult == sharing_violation)
                {
                    allTestsRun = false;
                }
                else if (hResult == io_error)
                {
                    // Clean up the previous dummy first.
                    try
                    {
                        Directory.Delete(testDirectoryPath);
                    }
                    catch (IOException)
                    {
                        // ignore subsequent errors
                    }

                    allTestsRun = false;
                }
                else
                {
                    // Any other IOException reaches the caller; permission failures are not
                    // IOException and also propagate.
                    throw;
                }
            }
            finally
            {
                // Removes the test directory after a successful creation so the probe leaves
                // nothing behind.
                if (Directory.Exists(testDirectoryPath) && allTestsRun)
                {
                    Directory.Delete(testDirectoryPath);
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the largest unit that keeps the value at least 1, for example 1536 gives "1.50
        /// KB"; zero and negatives give "0 Bytes".
        /// </summary>
        public static string GetFileSize(long byteCount)
        {
            var size = "0 Bytes";

            if (byteCount >= 1073741824L)
            {
                size = string.Format("{0:0.00}", byteCount / 1073741824D) + " GB";
            }
            else if (byteCount >= 1048576L)
            {
                size = string.Format("{0:0.00}", byteCount / 1048576D) + " MB";
            }
            else if (byteCount >= 1024L)
            {
                size = string.Format("{0:0.00}", byteCount / 1024D) + " KB";
            }
            else if (byteCount > 0L && byteCount < 1024L)
            {
                size = byteCount.ToString() + " Bytes";
            }

            return size;
        }

        public static string GetFileSize(long byteCount, FileSizeType type)
        {
            var size = "0 Bytes";
            // Negative counts skip every unit and return "0 Bytes".
            if (byteCount >= 0L)
            {
                switch (type)
                {
                    case FileSizeType.Automatic:
                        return GetFileSize(byteCount);
                    case FileSizeType.Bytes:
                        return byteCount.ToString() + " Bytes";
                    case FileSizeType.KiloBytes:
                        return string.Format("{0:0.00}", byteCount / 1024D) + " KB";
                    case FileSizeType.MegaBytes:
                        return string.Format("{0:0.00}", byteCount / 1048576D) + " MB";
                    case FileSizeType.GigaBytes:
                        return string.Format("{0:0.00}", byteCount / 1073741824D) + " GB";
                }
            }

            return size;
        }

        /// <summary>
        /// Replaces the characters Windows forbids in file names with underscores; control
        /// characters are left untouched.
        /// </summary>
        public static string ReplaceIllegalFilenameCharacters(string text)
        {
            //list all illegal char before execute the replace statement

            text = text.Replace('\\', '_'); // \
            text = text.Replace('/', '_'); // /
            text = text.Replace(':', '_'); // :
            text = text.Replace('*', '_'); // *
            text = text.Replace('?', '_'); // ?
            text = text.Replace('"', '_'); // "
            text = text.Replace('<', '_'); // <
            text = text.Replace('>', '_'); // >
            text = text.Replace('|', '_'); // |

            return text;
        }

        public static string CreateFileName(string fileName, string extension)
        {
            return CreateFileName(fileName, string.Empty, extension);
        }

        public static string CreateFileName(string fileName, string suffix, string extension)
        {
            // An empty name or extension yields an empty string rather than a name like ".txt".
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(extension))
            {
                return string.Empty;
            }

            // Trims only the base name, so the result, dot excluded, is at most 127 characters,
            // for example a 3-char extension with suffix "_12" leaves 121 for the name.
            var maxLength = 127 - suffix.Length - extension.Length;

            if (fileName.Length > maxLength)
            {
                fileName = fileName.Substring(0, maxLength);
            }

            return ReplaceIllegalFilenameCharacters(fileName + suffix + "." + extension);
        }

        /// <summary>
        /// Appends "_1", "_2" and so on to the original name until no file exists at that path.
        /// </summary>
        public static string CreateUniqueFileName(string path)
        {
            var filename = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path).TrimStart(new[] { '.' });
            var directory = Path.GetDirectoryName(path);
            var iteration = 1;

            while (File.Exists(path))
            {
                path = Path.Combine(directory, string.IsNullOrEmpty(extension)
                    ? ReplaceIllegalFilenameCharacters(filename + "_" + iteration)
                    : CreateFileName(filename, "_" + iteration, extension));
                iteration++;
            }

            return path;
        }

        public static string CreateUniqueFilePath(string directory, string filenameWithoutExtension, string extension)
        {
            return CreateUniqueFilePath(directory, filenameWithoutExtension, extension, f => false);
        }

        /// <summary>
        /// nameTaken lets callers reject names that are not yet on disk; with a null directory only
        /// nameTaken is consulted.
        /// </summary>
        public static string CreateUniqueFilePath(string directory, string filenameWithoutExtension, string extension, Func<string, bool> nameTaken)
        {
            var filename = CreateFileName(filenameWithoutExtension, extension);
            // With no directory the result is a bare file name.
            var path = string.IsNullOrEmpty(directory) ? filename : Path.Combine(directory, filename);
            var i = 1;
            while ((directory != null && File.Exists(path)) || nameTaken(filename))
            {
                filename = CreateFileName(filenameWithoutExtension, "_" + i, extension);
                path = string.IsNullOrEmpty(directory) ? filename : Path.Combine(directory, filename);
                i += 1;
            }

            return path;
        }

        /// <summary>
        /// Never throws for IO, security or access errors; it only reports them through the
        /// optional callback.
        /// </summary>
        public static void DeleteFileBestEffort(string path, Action<string, string, string> logError = null)
        {
            if (path == null)
            {
                return;
            }

            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                File.Delete(path);
            }
            catch (IOException x)
            {
                DeleteFileBestEffortExceptionLogger(logError, path, x);
            }
            catch (System.Security.SecurityException x)
            {
                DeleteFileBestEffortExceptionLogger(logError, path, x);
            }
            catch (UnauthorizedAccessException x)
            {
                DeleteFileBestEffortExceptionLogger(logError, path, x);
            }
        }

        private static void DeleteFileBestEffortExceptionLogger(Action<string, string, string> logError, string path, Exception x)
        {
            if (logError != null)
            {
                logError("Unable to delete file '{0}'. Message: '{1}'", path, x.Message);
            }
        }
    }
}
