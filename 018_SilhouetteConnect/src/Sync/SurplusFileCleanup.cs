/*
 * Finds local files that no database row accounts for. RemoveSurplusFiles runs the image, report
 * and attribute file cleanups in that order. The Detect methods build the candidate lists:
 * attribute files are checked against AttributeFile ids, and scan files against ImageCapture file
 * names. Reports are all listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Silhouette.Connect.Configuration;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Path = System.IO.Path;

namespace Silhouette.Connect.Sync
{
    public partial class SurplusFileCleanup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SurplusFileCleanup));

        private readonly IConnectDirectoryManager directoryManager;
        private readonly System.IO.Abstractions.IFileSystem fileSystem;

        public SurplusFileCleanup(IConnectDirectoryManager directoryManager, System.IO.Abstractions.IFileSystem fileSystem)
        {
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// A failure in an earlier step stops the later steps from running.
        /// </summary>
        public void RemoveSurplusFiles()
        {
            ClearSurplusImages();
            ClearSurplusReports();
            ClearSurplusAttributeFiles();
        }

        /// <summary>
        /// Being an iterator, this does no work, not even the directory check or database query,
        /// until it is enumerated. A file counts as surplus when its name, without extension and
        /// with "_thumbnail" removed, is not a GUID or matches no AttributeFile id. So a thumbnail
        /// of a known file is kept, while a file called notes.txt is returned.
        /// </summary>
        private IEnumerable<string> DetectSurplusAttributeFiles(string attributeFilesFolder)
        {
            if (!fileSystem.Directory.Exists(attributeFilesFolder))
            {
                yield break;
            }

            var allAttributeFiles = Database.Instance.AttributeFile
                .select()
                .Select(f => f.id)
                .ToHashSet();

            var files = fileSystem.Directory.EnumerateFiles(attributeFilesFolder, "*.*", System.IO.SearchOption.AllDirectories);
            foreach (var imagePath in files)
            {
                var atemptedId = fileSystem.Path.GetFileNameWithoutExtension(imagePath);
                var attemptedGuid = atemptedId.Replace("_thumbnail", string.Empty);
                if (!Guid.TryParse(attemptedGuid, out var guid) || !allAttributeFiles.Contains(guid))
                {
                    yield return imagePath;
                }
            }
        }

        /// <summary>
        /// Every PDF under the folder, subfolders included, counts as surplus. Access and IO errors
        /// are logged and give an empty list. Other exceptions propagate.
        /// </summary>
        private List<string> DetectSurplusReports(string reportsFolder)
        {
            if (Directory.Exists(reportsFolder))
            {
                try
                {
                    return Directory.EnumerateFiles(reportsFolder, "*.pdf", SearchOption.AllDirectories).ToList();
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Error("Unable to get list surplus reports", ex);
                }
                catch (IOException ex)
                {
                    Log.Error("Unable to get list surplus reports", ex);
                }
            }

            return new List<string>();
        }

        /// <summary>
        /// A .sdr file is surplus when its file name matches no capture file name, ignoring case.
        /// The capture query runs outside the try, so its failures propagate, while any error
        /// during enumeration is logged and gives an empty list.
        /// </summary>
        private List<string> DetectSurplusImages(string imagesFolder)
        {
            if (Directory.Exists(imagesFolder))
            {
                var allImages = ImageCapture.Select(false).Select(a => a.filename).ToHashSet(StringComparer.OrdinalIgnoreCase);

                try
                {
                    return Directory.EnumerateFiles(imagesFolder, "*.sdr", SearchOption.AllDirectories)
                        .Select(imagePath => new { imagePath, filename = Path.GetFileName(imagePath) })
                        .Where(a => !allImages.Contains(a.filename))
                        .Select(a => a.imagePath)
                        .ToList();
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to get list surplus reports", ex);
                }
            }

            return new List<string>();
        }
    }
}
