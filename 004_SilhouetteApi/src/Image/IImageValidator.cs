/*
 * Decides whether measurements can be calculated for an image. It compares the incoming ImageDto
 * with its stored ImageCapture and returns any errors as a read-only list.
 */
using System.Collections.Generic;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Defines the Validator for Images
    /// </summary>
    public interface IImageValidator
    {
        IReadOnlyList<OperationError> CanCalculateMeasurement(ImageDto image, ImageCapture storedDetails);
    }
}
