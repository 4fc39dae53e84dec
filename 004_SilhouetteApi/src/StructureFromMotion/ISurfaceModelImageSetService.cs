/*
 * Declares operations on surface model image sets: creating and fetching a set, adding JPEG images
 * to it by index, and confirming or cancelling it.
 */
using System;
using System.Threading.Tasks;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.StructureFromMotion
{
    public interface ISurfaceModelImageSetService
    {
        IOperationResult<SurfaceModelImageSetDto> GetImageSet(Guid id, bool includeImages = false);
        IOperationResult<SurfaceModelImageSetDto> CreateImageSet();
        IOperationResult CancelImageSet(Guid id);
        IOperationResult ConfirmImageSet(Guid id, bool hasUploadError);
        /// <summary>
        /// Only image creation is asynchronous; besides the set id and image index, it takes the
        /// patient and fiducial type ids.
        /// </summary>
        Task<IOperationResult<SurfaceModelImageDto>> CreateImage(
            Guid patientId, Guid fiducialTypeId, Guid imageSetId, int imageIndex, byte[] jpgData);
    }
}
