/*
 * Moves structure-from-motion files between HTTP responses and the scan-data repository. Both save
 * methods share one routine that unpacks a zip response body and stores each entry for the image
 * set. The read methods fetch the image, the feature database files and single auxiliary files by
 * image set ID. DeleteAuxiliaryFiles removes the set's auxiliary files.
 */
using System;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Silhouette.DataAccess.Framework;
using System.Net.Http;
using System.Collections.Generic;

namespace Silhouette.Api.StructureFromMotion.Helpers
{
    public class SfmIoHelper : ISfmIoHelper
    {
        private readonly IScanDataRecordRepository scanDataRecordRepository;

        public SfmIoHelper(IScanDataRecordRepository scanDataRecordRepository)
        {
            this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
        }

        public async Task SaveFeatureExtractionContentResults(HttpContent zipFileContent, Guid imageSetId)
        {
            await this.SaveFilesAsync(zipFileContent, imageSetId).ConfigureAwait(false);
        }

        public async Task SaveFeatureMatchingContentResults(HttpContent zipFileContent, Guid imageSetId)
        {
            await this.SaveFilesAsync(zipFileContent, imageSetId).ConfigureAwait(false);
        }

        /// <summary>
        /// Entries are opened and written one at a time, in archive order. entry.Name drops any
        /// folder path inside the archive, so stored names are bare file names. Disposing the
        /// archive also disposes the response stream, since leaveOpen defaults to false.
        /// </summary>
        private async Task SaveFilesAsync(HttpContent zipFileContent, Guid imageSetId)
        {
            var stream = await zipFileContent.ReadAsStreamAsync().ConfigureAwait(false);
            using (var zipArchive = new ZipArchive(stream))
            {
                var entries = zipArchive.Entries;
                foreach (var entry in entries)
                {
                    using (var zipStream = entry.Open())
                    {
                        await this.scanDataRecordRepository.WriteSfmFeatureResultFileAsync(imageSetId, entry.Name, zipStream).ConfigureAwait(false);
                    }
                }
            }
        }

        public async Task<byte[]> GetSfmImageFile(Guid imageSetId, int imageIndex)
        {
            return await this.scanDataRecordRepository.ReadSfmImageFileAsync(imageSetId, imageIndex).ConfigureAwait(false);
        }

        public async Task<IReadOnlyList<byte[]>> GetDbFiles(Guid imageSetId)
        {
            return await this.scanDataRecordRepository.ReadSfmAuxiliaryFilesAsync(imageSetId, FileTypes.SfmFeatures).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the file only when exactly one is stored; zero or several matches both give
        /// null.
        /// </summary>
        private async Task<byte[]> GetSingleAuxiliaryFile(Guid imageSetId, FileTypes fileType)
        {
            var files = await this.scanDataRecordRepository.ReadSfmAuxiliaryFilesAsync(imageSetId, fileType).ConfigureAwait(false);
            return files.Count == 1 ? files[0] : null;
        } 
        
        /// <summary>
        /// Decodes the bytes as UTF-8 and removes trailing NUL characters, so the bytes of {"a":1}
        /// followed by two zero bytes become {"a":1}.
        /// </summary>
        private async Task<string> GetSingleAuxiliaryFileAsJsonString(Guid imageSetId, FileTypes fileType)
        {
            var file = await this.GetSingleAuxiliaryFile(imageSetId, fileType).ConfigureAwait(false);
            return Encoding.UTF8.GetString(file).TrimEnd('\0');
        }

        public async Task<byte[]> GetFiducialFile(Guid imageSetId)
        {
            return await this.GetSingleAuxiliaryFile(imageSetId, FileTypes.FiducialJson).ConfigureAwait(false);
        }

        public async Task<string> GetFiducialFileAsJsonString(Guid imageSetId)
        {
            return await this.GetSingleAuxiliaryFileAsJsonString(imageSetId, FileTypes.FiducialJson).ConfigureAwait(false);
        }

        public async Task<string> GetCameraFileAsJsonString(Guid imageSetId)
        {
            return await this.GetSingleAuxiliaryFileAsJsonString(imageSetId, FileTypes.CameraJson).ConfigureAwait(false);
        }

        public async Task<string> GetPointcloudFileAsJsonString(Guid imageSetId)
        {
            return await this.GetSingleAuxiliaryFileAsJsonString(imageSetId, FileTypes.SfmPointcloud).ConfigureAwait(false);
        }

        public void DeleteAuxiliaryFiles(Guid imageSetId)
        {
            this.scanDataRecordRepository.DeleteSfmAuxiliaryFiles(imageSetId);
        }
    }
}
