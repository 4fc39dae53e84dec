using System;
using System.Threading.Tasks;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.M2.Api.Dtos;

namespace Silhouette.Api.Image
{
    public interface ISdrService
    {
        /// <summary>
        /// A null SDR id is accepted, which the other save calls do not allow.
        /// </summary>
        Task<IOperationResult<ImageDto>> SaveImageSdr(Guid patient, Guid? sdrId, byte[] jpegData);

        /// <summary>
        /// Saves a 2D SDR according to the provided parameters
        /// </summary>
        /// <param name="sdrMetaData">The Sdr Metadata</param>
        /// <param name="sdrData">The SDR raw image data</param>
        Task<IOperationResult<ImageCapture>> SaveSdr(SdrDto sdrMetaData, byte[] sdrData);

        /// <summary>
        /// Saves an SDR, no measurements calculated
        /// </summary>
        /// <param name="imageSetId">Correlates time-sequenced SDR images</param>
        /// <param name="jpgData">JPEG encoded image</param>
        /// <param name="patient">Patient ID</param>
        Task<IOperationResult<ImageDto>> SaveSfmSdr(Guid imageSetId, Guid patient, byte[] jpgData);

        /// <summary>
        /// Stores a single frame of an image set; the index orders it in the time sequence.
        /// </summary>
        Task<IOperationResult> SaveSfmImageFile(Guid imageSetId, int imageIndex, byte[] jpgData);

        /// <summary>
        /// Saves a mobile 2D capture from its JPEG content.
        /// </summary>
        Task<IOperationResult<ImageDto>> SaveMobile2DSdr(Guid patientId, byte[] jpgContent);

        /// <summary>
        /// Adds the JPEG file to a capture that already exists.
        /// </summary>
        Task<IOperationResult> SaveDevice2DImageFile(Guid imageCaptureId, byte[] jpgData);

        /// <summary>
        /// Runs synchronously, unlike the 2D file save above it.
        /// </summary>
        IOperationResult SaveDevice3DImageFile(Guid imageCaptureId, byte[] jpgData);
    }
}
