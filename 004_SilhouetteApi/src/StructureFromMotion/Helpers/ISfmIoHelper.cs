using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Silhouette.Api.StructureFromMotion.Helpers
{
    /// <summary>
    /// File storage for one image set, keyed by imageSetId. The extraction and matching results
    /// saved here are later read back as database, fiducial, camera and point cloud files.
    /// DeleteAuxiliaryFiles is synchronous and should run only after the image set has been saved,
    /// because it removes the intermediate .ply, .csv and .json files the getters read. GetDbFiles
    /// returns one byte array per database, in a read-only list.
    /// </summary>
    public interface ISfmIoHelper
    {
        /// <summary>
        /// Save features results to file
        /// </summary>
        /// <param name="fileContent">Content to save as a file.</param>
        /// <param name="imageSetId"></param>
        Task SaveFeatureExtractionContentResults(HttpContent fileContent, Guid imageSetId);

        /// <summary>
        /// Save match matching results to file
        /// </summary>
        /// <param name="fileContent">Content to save as a file.</param>
        /// <param name="imageSetId"></param>
        Task SaveFeatureMatchingContentResults(HttpContent fileContent, Guid imageSetId);

        /// <summary>
        /// Get SFM file image content as byte array
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <param name="imageIndex">Image Index</param>
        /// <returns></returns>
        Task<byte[]> GetSfmImageFile(Guid imageSetId, int imageIndex);

        /// <summary>
        /// Get Measurement database files as a collection of byte arrays
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <returns></returns>
        Task<IReadOnlyList<byte[]>> GetDbFiles(Guid imageSetId);

        /// <summary>
        /// Get fiducial file content
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <returns></returns>
        Task<byte[]> GetFiducialFile(Guid imageSetId);

        /// <summary>
        /// Return the fiducial file for a given image set Id as a json string
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <returns></returns>
        Task<string> GetFiducialFileAsJsonString(Guid imageSetId);

        /// <summary>
        /// Return the camera file for a given image set Id as a json string
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <returns></returns>
        Task<string> GetCameraFileAsJsonString(Guid imageSetId);

        /// <summary>
        /// Return the point cloud file for a given image set Id as a json string
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <returns></returns>
        Task<string> GetPointcloudFileAsJsonString(Guid imageSetId);

        /// <summary>
        /// Deletes image set files and directories that are not required after an image set has been saved (e.g. .ply, .csv and .json files)
        /// </summary>
        /// <param name="imageSetId"></param>
        void DeleteAuxiliaryFiles(Guid imageSetId);
    }
}
