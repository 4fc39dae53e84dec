using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Defines the service operations for Image
    /// </summary>
    public interface IImageService
    {
        /// <summary>
        /// Measures one image and returns it with the measurements filled in.
        /// </summary>
        IOperationResult<ImageDto> CalculateMeasurementsForSingleImage(ImageDto image);
        /// <summary>
        /// Saves images along with their outlines and rulers in one call, returning the stored
        /// captures.
        /// </summary>
        IReadOnlyList<ImageCapture> SaveImagesAndOutlinesAndRulers(IReadOnlyCollection<ImageDtoToSave> images);

        /// <summary>
        /// Move Image From Wound State to Assessment State.
        /// </summary>
        Task<IOperationResult> MoveImage(Guid imageId, MoveImageDto imageMove);

        /// <summary>
        /// Deletes a image
        /// </summary>
        /// <param name="id">The image id to delete</param>
        IOperationResult DeleteImage(Guid id, DeleteImageDto imageDelete);
        
        /// <summary>
        /// Gets the image details of the provided image id
        /// </summary>
        /// <param name="imageId">The id of the image capture to get the details of</param>
        /// <returns>The image capture details</returns>
        IOperationResult<ImageDto> GetImageDetails(Guid imageId);
        
        /// <summary>
        /// Copies an image as set out in the request and reports the result.
        /// </summary>
        IOperationResult<ImageReplicationResponse> ReplicateImage(Guid id, ImageReplicationRequest replicationDto);
    }
}
