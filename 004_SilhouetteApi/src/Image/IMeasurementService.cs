using System;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Interface for Measuring Captured Images
    /// </summary>
    public interface IMeasurementService
    {
        /// <summary>
        /// Measures the image from the given outlines and rulers, and returns the areas, lengths
        /// and other values found.
        /// </summary>
        IOperationResult<ImageMeasurementResult> MeasureImage(Guid imageId, OutlineDto[] outlines, RulerDto[] rulers);
    }
}
