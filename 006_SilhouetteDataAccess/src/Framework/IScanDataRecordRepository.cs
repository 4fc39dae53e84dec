using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CsvHelper;
using Silhouette.Common.OperationHandling;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Scan data records are stored as files under the Scan Data folder, keyed by image capture id,
    /// and structure-from-motion files are stored per image set.
    /// </summary>
    public interface IScanDataRecordRepository
    {
        /// <summary>
        /// Serialise this SDR object into its' MimeZip representation
        /// and save it on the file system. If the Id of the Sdr object is
        /// not yet set, it will get set now and stored in the returned Id object.
        /// </summary>
        void Save(IScanDataRecord sdr);

        /// <summary>
        /// Restore this ScanDataRecord object from the content on the disk.
        /// If this ScanRecord was created in the present, no disk caching will be
        /// done (used for SKU).
        ///
        /// This function restores the ScanDataRecord that is given exclusively by
        /// the ImageCaptureId.
        /// </summary>
        IScanDataRecord Load(Guid imageCaptureId);


        /// <summary>
        /// Does an SDR file exist with the given Id, in the Scan Data folder
        /// </summary>
        bool Exists(Guid imageId);


        /// <summary>
        /// Removes the record file for one image capture; image set files are handled by the
        /// ImageSet methods.
        /// </summary>
        void Delete(Guid imageId);


        /// <summary>
        /// Obsolete; callers should prefer the methods that read and write content directly.
        /// </summary>
        [Obsolete]
        string GetFilePath(Guid imageId);

        /// <summary>
        /// Loads the SDR from file and returns the read object as an operation result.
        /// If this operation is successful, the Sdr object will be in the successful state.
        /// Should there be an error in reading the Sdr file (missing file, load error),
        /// the Sdr object will be in the failed state with error messages assiciated.
        /// </summary>
        /// <param name="imageId">
        ///   The image Guid, any other id with respect to this image will be ingored.
        /// </param>
        /// <returns>
        ///   The result object which may or may not contain Sdr object.
        /// </returns>
        IOperationResult<IScanDataRecord> GetSdr(Guid imageId);

        /// <summary>
        /// Writes a SDR's bytes to the file system.
        /// </summary>
        /// <param name="imageId"></param>
        /// <param name="sdrContent"></param>
        /// <returns></returns>
        Task WriteSdrAsync(Guid imageId,
            byte[] sdrContent);

        /// <summary>
        /// Writes an SFM image file (only) for the given imageSetId
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <param name="imageIndex"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        Task WriteSfmImageFileAsync(Guid imageSetId,
            int imageIndex,
            Stream stream);

        /// <summary>
        /// Writes an SFM(Structure From Motion) auxiliary file (only) for the given imageSetId
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <param name="fileName">The file name without the path</param>
        /// <param name="stream"></param>
        /// <returns></returns>
        Task WriteSfmFeatureResultFileAsync(Guid imageSetId,
            string fileName,
            Stream stream);

        /// <summary>
        /// Reads the SFM image file, returns null if not found
        /// </summary>
        Task<byte[]> ReadSfmImageFileAsync(Guid imageSetId, int imageIndex);

        /// <summary>
        /// Reads the specified SFM auxiliary file(s), returns an empty list if not found
        /// </summary>
        Task<IReadOnlyList<byte[]>> ReadSfmAuxiliaryFilesAsync(Guid imageSetId,
            FileTypes fileTypes);

        /// <summary>
        /// Deletes only the SFM auxiliary files from an ImageSet folder, leaves all other files intact.
        /// </summary>
        void DeleteSfmAuxiliaryFiles(Guid imageSetId);

        /// <summary>
        /// Deletes all ImageSet files associated with an ImageSet folder.
        /// <para/>
        /// This includes SFM files and all linked ImageCaptures.
        /// </summary>
        void DeleteAllImageSetFiles(Guid imageSetId);

        /// <summary>
        /// Replicates the ScanDataRecordObject from <paramref name="imageId"/> into
        /// a cache (copy) of it with id <paramref name="newImageId"/>.
        /// </summary>
        /// <param name="imageId"></param>
        /// <param name="newImageId"></param>
        void ReplicateSdr(Guid imageId, Guid newImageId);
    }
}
