using System.Collections.Generic;
using Silhouette.Common;

namespace Silhouette.Connect.Sync
{
    public partial class SurplusFileCleanup
    {
        /// <summary>
        /// Deletes the .sdr files under the clinical images folder that no image capture row names.
        /// </summary>
        private void ClearSurplusImages()
        {
            DeleteFiles("images", DetectSurplusImages(directoryManager.GetClinicalImagesDirectory()));
        }

        /// <summary>
        /// Deletes the generated PDF reports; they are made again when asked for.
        /// </summary>
        private void ClearSurplusReports()
        {
            DeleteFiles("reports", DetectSurplusReports(directoryManager.ReportsPath));
        }

        /// <summary>
        /// Deletes the files under the file notes folder that no attachment row names.
        /// </summary>
        private void ClearSurplusAttributeFiles()
        {
            // Listed in full before deleting, so the folder is not changed while it is enumerated.
            DeleteFiles("attribute files", new List<string>(DetectSurplusAttributeFiles(directoryManager.GetFileNotesDirectory())));
        }

        private static void DeleteFiles(string kind, List<string> surplusFiles)
        {
            Log.InfoFormat("Removing {0} surplus {1}.", surplusFiles.Count, kind);
            foreach (var surplusFile in surplusFiles)
            {
                FileUtil.DeleteFileBestEffort(surplusFile, Log.ErrorFormat);
            }
        }
    }
}
