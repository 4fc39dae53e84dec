/*
 * Detects a wound boundary on a stored image by id, either guided by a request or through the ML
 * call that needs only the id.
 */
using System;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Image.BoundaryDetection
{
    public interface IBoundaryDetectionService
    {
        IOperationResult<BoundaryDetectionResponse> DetectBoundary(Guid imageId, BoundaryDetectionRequest request);
        IOperationResult<BoundaryDetectionResponse> DetectBoundaryML(Guid imageId);
    }
}
