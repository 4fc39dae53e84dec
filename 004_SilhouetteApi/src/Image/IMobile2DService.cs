/*
 * Manages the image data record for a mobile 2D capture and the saving of its JPEG. Image data can
 * be created empty or with every field given, read back by id, and confirmed or cancelled by id.
 * Saving the JPEG ties together a patient, an image data id and a fiducial type, and returns an
 * ImageDto asynchronously.
 */
using System;
using System.Threading.Tasks;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Processes iOS captured mobile 2D images
    /// </summary>
    public interface IMobile2DService
    {
        IOperationResult<Mobile2DImageDataDto> CreateImageData();

        IOperationResult<Mobile2DImageDataDto> CreateImageData(
            Guid id,
            Guid imageCaptureId,
            Guid fiducialTypeId,
            Mobile2DImageStatus status,
            bool isAccepted,
            double? imageScale);

        IOperationResult<Mobile2DImageDataDto> GetImageData(Guid id);

        Task<IOperationResult<ImageDto>> SaveMobile2DImage(Guid patientId, Guid imageDataId, Guid fiducialTypeId, byte[] jpgData);

        IOperationResult<Mobile2DImageDataDto> ConfirmImageData(Guid id);

        IOperationResult<Mobile2DImageDataDto> CancelImageData(Guid id);
    }
}
