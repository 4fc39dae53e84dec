using System;
using Silhouette.DataAccess.Domain;
#pragma warning disable 1591

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Matching results hang off an image set, so the set must be created before results are added.
    /// </summary>
    public interface ISurfaceModelMatchingResultsRepository
    {
        /// <summary>
        /// Creates a Surface Model Matching Results. Surface Model Image Set must exist.
        /// This method will throw SQLException if no Surface Model Image Set is found or if SQL Errors occur.
        /// </summary>
        SurfaceModelMatchingResults Create(Guid surfaceModelImageSetId, string cameraJson, string pointCloudJson);
    }
}
