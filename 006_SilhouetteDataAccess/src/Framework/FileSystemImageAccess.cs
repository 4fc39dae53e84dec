/*
 * Stores scan data records and SfM files as plain files under a root folder. FileSystemImageAccess
 * only exposes a private repository, which creates the root folder on construction and derives
 * every path from it. SDR files are named after the image id and placed by
 * DirectoryUtil.GetDirectoryFromFilename. SfM images and auxiliary files are placed by
 * DirectoryUtil.GetDirectoryFromFileId using the image set id. Writes use FileMode.Create and so
 * overwrite existing files, while reads, deletes and lookups check for existence where a missing
 * file is an expected case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

using log4net;

using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.DataAccess.Framework
{
    public sealed class FileSystemImageAccess : IImageAccess
    {
        private readonly IScanDataRecordRepository scanDataRecord;

        public FileSystemImageAccess(string rootFolder)
        {
            // The repository is created eagerly, so the root folder is created while this object
            // is constructed, and a null rootFolder throws here.
            this.scanDataRecord = new FileSystemScanDataRecordRepository(rootFolder);
        }

        public IScanDataRecordRepository ScanDataRecord
        {
            [DebuggerStepThrough]
            get => this.scanDataRecord;
        }

        private sealed class FileSystemScanDataRecordRepository : IScanDataRecordRepository
        {
            private static readonly ILog Log = LogManager.GetLogger(typeof(FileSystemScanDataRecordRepository));
            private readonly string sdrBaseDirectory;

            public FileSystemScanDataRecordRepository(string sdrBaseDirectory)
            {
                this.sdrBaseDirectory = sdrBaseDirectory ?? throw new ArgumentNullException("sdrBaseDirectory");
                DirectoryUtil.CreateDirectoryIfRequired(sdrBaseDirectory);
            }

            public string GetFilePath(Guid imageId)
            {
                // The file name is the image id in the default Guid text form plus .sdr, and the
                // directory is derived from that name.
                string sdrFileName = string.Format("{0}.sdr", imageId);
                string sdrDirectory = DirectoryUtil.GetDirectoryFromFilename(this.sdrBaseDirectory, sdrFileName);
                return Path.Combine(sdrDirectory, sdrFileName);
            }

            /// <summary>
            /// Places files by image set id, so every SfM file of one set shares a directory.
            /// </summary>
            private string GetFileFullPath(Guid imageSetId, string fileName)
            {
                string directory = DirectoryUtil.GetDirectoryFromFileId(this.sdrBaseDirectory, imageSetId);
                var fullPath = Path.Combine(directory, fileName);
                return fullPath;
            }

            public void Save(IScanDataRecord sdr)
            {
                string fileName = GetFilePath(sdr.Id);
                // Opens exclusively and truncates any existing file before the record writes
                // itself into the stream.
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    sdr.ToStream(fs);
                }
            }

            /// <summary>
            /// Writes raw SDR bytes, replacing any existing file. An empty id or null content is
            /// rejected before any file is touched.
            /// </summary>
            public async Task WriteSdrAsync(Guid imageId, byte[] sdrContent)
            {
                if (imageId == Guid.Empty)
                {
                    throw new ArgumentException("Must have a valid sdr id", "imageId");
                }

                if (sdrContent == null)
                {
                    throw new ArgumentNullException("sdrContent");
                }

                string fileName = GetFilePath(imageId);
                using (var fileStream = new FileStream(fileName, FileMode.Create))
                {
                    await fileStream.WriteAsync(sdrContent, 0, sdrContent.Length).ConfigureAwait(false);
                }
            }

            public IScanDataRecord Load(Guid imageId)
            {
                string fileName = GetFilePath(imageId);
                // A missing file yields null rather than an exception. GetSdr checks Exists first
                // so it can report NotFound instead.
                if (!File.Exists(fileName))
                {
                    return null;
                }

                using (Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return SdrFacade.GetSdr(fileStream);
                }
            }

            /// <summary>
            /// The image set id is validated in WriteSfmFeatureResultFileAsync, so only the index
            /// is checked here.
            /// </summary>
            public async Task WriteSfmImageFileAsync(Guid imageSetId, int imageIndex, Stream stream)
            {
                if (imageIndex < 0)
                {
                    throw new ArgumentException("Must have a valid image index", "imageIndex");
                }

                string fileName = this.GetSfmImageFileName(imageSetId, imageIndex);

                await this.WriteSfmFeatureResultFileAsync(imageSetId, fileName, stream).ConfigureAwait(false);
            }

            /// <summary>
            /// Creates, or overwrites, an SfM feature result file, and saves it in an appropriate location in the
            /// filesystem.
            /// </summary>
            /// <param name="imageSetId">
            /// The identifier for the main scan, and image set. Must not be default/<see cref="Guid.Empty"/>.
            /// </param>
            /// <param name="fileName">The file name (not including full path) of the SfM feature result file.</param>
            /// <param name="stream">The contents of the file. Must not be null.</param>
            public async Task WriteSfmFeatureResultFileAsync(Guid imageSetId, string fileName, Stream stream)
            {
                if (imageSetId == Guid.Empty)
                {
                    throw new ArgumentException("Must have a valid main image id", "imageSetId");
                }

                if (stream == null)
                {
                    throw new ArgumentNullException("The content stream is null", "stream");
                }

                // The file name is combined as given with the image set's directory.
                var fullPath = this.GetFileFullPath(imageSetId, fileName);

                using (var fileStream = new FileStream(fullPath, FileMode.Create))
                {
                    await stream.CopyToAsync(fileStream).ConfigureAwait(false);
                }
            }

            /// <summary>
            /// Reads the image written by WriteSfmImageFileAsync for the same set id and index. A
            /// missing file throws when the FileStream is opened.
            /// </summary>
            public async Task<byte[]> ReadSfmImageFileAsync(Guid imageSetId, int imageIndex)
            {
                string fileName = this.GetSfmImageFileName(imageSetId, imageIndex);
                string filePath = this.GetFileFullPath(imageSetId, fileName);

                var content = await ReadAsByte(filePath).ConfigureAwait(false);
                return content;
            }

            /// <summary>
            /// Returns the contents of every file in the set's directory that matches the type's
            /// pattern, in the order Directory.GetFiles lists them. No matches gives an empty list.
            /// </summary>
            public async Task<IReadOnlyList<byte[]>> ReadSfmAuxiliaryFilesAsync(Guid imageSetId, FileTypes fileTypes)
            {
                string directory = DirectoryUtil.GetDirectoryFromFileId(this.sdrBaseDirectory, imageSetId);
                var fileNamesWithoutFingerprints = Directory.GetFiles(
                    directory,
                    fileTypes.GetFilePattern(imageSetId));
                var fileContents = new List<byte[]>(fileNamesWithoutFingerprints.Length);
                foreach (string fileNameWithoutFingerprint in fileNamesWithoutFingerprints)
                {
                    string fileFullPath = Path.Combine(directory, fileNameWithoutFingerprint);
                    var fileContent = await ReadAsByte(fileFullPath).ConfigureAwait(false);
                    fileContents.Add(fileContent);
                }

                return fileContents;
            }

            /// <summary>
            /// Sizes the buffer from the file's length at the time it is opened.
            /// </summary>
            private static async Task<byte[]> ReadAsByte(string filePath)
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[fs.Length];
                    await fs.ReadAsync(buffer, 0, (int)fs.Length).ConfigureAwait(false);
                    return buffer;
                }
            }

            /// <summary>
            /// Wraps Exists and Load in an operation result. A missing file gives NotFound,
            /// otherwise Ok with the loaded record, and any exception is logged and returned as
            /// Error rather than thrown.
            /// </summary>
            public IOperationResult<IScanDataRecord> GetSdr(Guid imageId)
            {
                try
                {
                    if (!this.Exists(imageId))
                    {
                        return OperationResult<IScanDataRecord>.Error(
                            OperationStatus.NotFound,
                            new[] { new OperationError("imageId", "SDR does not exist") });
                    }

                    var sdr = this.Load(imageId);
                    return OperationResult<IScanDataRecord>.Ok(sdr);
                }
                catch (Exception ex)
                {
                    Log.Error("Error loading sdr", ex);
                    return OperationResult<IScanDataRecord>.Error(OperationStatus.Error, "Error loading sdr");
                }
            }

            /// <summary>
            /// Removes the fiducial, camera, point cloud and zip header files by their pattern as
            /// an exact name, and every file matching the database pattern.
            /// </summary>
            public void DeleteSfmAuxiliaryFiles(Guid imageSetId)
            {
                this.DeleteSingleFile(FileTypes.Fiducial, imageSetId);
                this.DeleteSingleFile(FileTypes.Camera, imageSetId);
                this.DeleteSingleFile(FileTypes.PointCloud, imageSetId);
                this.DeleteSingleFile(FileTypes.XmlZipHeader, imageSetId);
                this.DeleteMultiFiles(FileTypes.Database, imageSetId);
            }

            /// <summary>
            /// Deletes whatever matches the All pattern in the set's directory.
            /// </summary>
            public void DeleteAllImageSetFiles(Guid imageSetId)
            {
                this.DeleteMultiFiles(FileTypes.All, imageSetId);
            }

            /// <summary>
            /// Uses the type's pattern as a literal file name inside the set's directory, and does
            /// nothing when that file is absent.
            /// </summary>
            private void DeleteSingleFile(FileTypes fileType, Guid imageSetId)
            {
                var pattern = fileType.GetFilePattern(imageSetId);
                var fullPath = this.GetFileFullPath(imageSetId, pattern);
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
            }

            /// <summary>
            /// Deletes every file in the set's directory that matches the pattern. A missing
            /// directory makes Directory.GetFiles throw DirectoryNotFoundException.
            /// </summary>
            private void DeleteMultiFiles(FileTypes fileType, Guid imageSetId)
            {
                string directory = DirectoryUtil.GetDirectoryFromFileId(this.sdrBaseDirectory, imageSetId);

                var files = Directory.GetFiles(directory, fileType.GetFilePattern(imageSetId));
                foreach (var filePath in files)
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }

            public bool Exists(Guid imageId)
            {
                string fileName = this.GetFilePath(imageId);
                return File.Exists(fileName);
            }

            public void Delete(Guid imageId)
            {
                string fileName = this.GetFilePath(imageId);

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }

            private string GetSfmImageFileName(Guid imageSetId, int imageIndex)
            {
                // Example: set id S and index 3 give "S_3.jpeg".
                return $"{imageSetId}_{imageIndex}.jpeg";
            }

            /// <summary>
            /// Copies the SDR to the path for the new id. A missing source throws
            /// FileNotFoundException first, and File.Copy without overwrite throws IOException if a
            /// file already exists at the destination.
            /// </summary>
            public void ReplicateSdr(Guid imageId, Guid newImageId)
            {
                string sourceFilePath = this.GetFilePath(imageId);
                if (!File.Exists(sourceFilePath))
                {
                    throw new FileNotFoundException("Source SDR file not found.", sourceFilePath);
                }

                string destinationFilePath = this.GetFilePath(newImageId);
                File.Copy(sourceFilePath, destinationFilePath);
                Log.Info($"SDR file replicated from {sourceFilePath} to {destinationFilePath}");
            }
        }
    }
}
