namespace Silhouette.Connect.Configuration
{
    using System.IO;
    using System.IO.Abstractions;
    using System.Linq;

    public static class FileSystemExtensions
    {
        /// <summary>
        /// True when the clinical images folder, or any folder below it, holds an SDR file.
        /// </summary>
        public static bool HasAnySdrFiles(this IFileSystem fileSystem, IConnectDirectoryManager directoryManager)
        {
            var clinicalImagesDirectory = directoryManager.GetClinicalImagesDirectory();
            return fileSystem.Directory.Exists(clinicalImagesDirectory) &&
                   fileSystem.Directory.EnumerateFiles(clinicalImagesDirectory, "*.sdr", SearchOption.AllDirectories).Any();
        }
    }
}
