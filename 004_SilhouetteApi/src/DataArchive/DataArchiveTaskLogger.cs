namespace Silhouette.Api.DataArchive
{
    using System;
    using System.IO;
    using System.IO.Abstractions;

    public class DataArchiveTaskLogger : IDataArchiveTaskLogger
    {
        private readonly IFileSystem fileSystem;

        /// <summary>
        /// The UTC time is read again for every line written.
        /// </summary>
        private static string LogDateTime => DateTime.UtcNow.ToString(Constants.UtcDateTimeFormat);

        private StreamWriter errorLogWriter;
        private StreamWriter progressLogWriter;

        public DataArchiveTaskLogger(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// Empty and null arguments both throw ArgumentNullException. CreateText replaces any
        /// existing log with the same archive name.
        /// </summary>
        public void Create(string outputPath, string dataArchiveName)
        {
            if (string.IsNullOrEmpty(outputPath))
            {
                throw new ArgumentNullException(nameof(outputPath));
            }

            if (string.IsNullOrEmpty(dataArchiveName))
            {
                throw new ArgumentNullException(nameof(dataArchiveName));
            }

            var errorLogFile = fileSystem.Path.Combine(outputPath, $"{dataArchiveName}_ErrorLog.txt");
            var progressLogFile = fileSystem.Path.Combine(outputPath, $"{dataArchiveName}_ProgressLog.txt");

            errorLogWriter = fileSystem.File.CreateText(errorLogFile);
            progressLogWriter = fileSystem.File.CreateText(progressLogFile);

            errorLogWriter.AutoFlush = true;
            progressLogWriter.AutoFlush = true;
        }

        public void LogProgress(string message)
        {
            // Blank messages are dropped without being written.
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            progressLogWriter?.WriteLine($"{LogDateTime} {message}");
        }

        public void LogError(string error)
        {
            if (string.IsNullOrWhiteSpace(error))
            {
                return;
            }

            errorLogWriter?.WriteLine($"{LogDateTime} {error}");
        }

        public void Dispose()
        {
            errorLogWriter?.Dispose();
            progressLogWriter?.Dispose();
        }
    }
}
