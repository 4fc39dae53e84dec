/*
 * Gathers the local files a sync must upload. New or modified image captures that have a file name
 * come first, mapped to their scan data record paths. New or modified attribute files follow, with
 * paths resolved from machine settings. Only attribute files are flagged for deletion once
 * uploaded.
 */
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Sync;
using Silhouette.Connect.Configuration;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Connect.Sync
{
    internal static class ModifiedFilesHelper
    {
        public static List<FileUploadDetails> GetModifiedFilesList()
        {
            var list = new List<FileUploadDetails>();
            list.AddRange(GetImageCaptureList());
            list.AddRange(GetAttributeFileList());
            return list;
        }

        private static IEnumerable<FileUploadDetails> GetImageCaptureList()
        {
            var images = ImageCapture.SelectNewOrModifiedImages();
            // Rows with a null or empty file name are skipped. The query is deferred until
            // AddRange enumerates it.
            return images
                .Where(row => !string.IsNullOrEmpty(row.filename))
                .Select(row => new FileUploadDetails(row.filename, Database.Instance.Images.ScanDataRecord.GetFilePath(row.id), FileTransferType.Image));
        }

        private static IEnumerable<FileUploadDetails> GetAttributeFileList()
        {
            var attributeFiles = AttributeFile.SelectNewOrModifiedAttributeFiles();
            var directoryManager = new DirectoryManager(null, DirectoryManagerMode.MachineSettingsValue);
            return attributeFiles.Select(row => CreateFileUploadDetails(row, directoryManager));
        }

        private static FileUploadDetails CreateFileUploadDetails(AttributeFile row, DirectoryManager directoryManager)
        {
            string filePath = directoryManager.GetAttributeFilePath(row.FileSystemFileName);
            // Once the transfer succeeds, the local attribute file is deleted, while image files
            // are kept.
            return new FileUploadDetails(row.FileSystemFileName, filePath, FileTransferType.AttributeFile)
            {
                DeleteFileAfterSuccessfullTransfer = true
            };
        }
    }
}
