using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// No ID or JSON argument is checked here; whatever is passed goes straight to CreateNew and is
    /// saved.
    /// </summary>
    public class SurfaceModelMatchingResultsRepository: ISurfaceModelMatchingResultsRepository
    {
        /// <summary>
        /// Creates a new surface modelling matching results.
        /// </summary>
        /// <param name="surfaceModelImageSetId"></param>
        /// <param name="cameraJson"></param>
        /// <param name="pointCloudJson"></param>
        /// <returns></returns>
        public SurfaceModelMatchingResults Create(Guid surfaceModelImageSetId, string cameraJson, string pointCloudJson)
        {
            // The record is saved before it is returned, so callers get a persisted record.
            var data = SurfaceModelMatchingResults.CreateNew(surfaceModelImageSetId, cameraJson, pointCloudJson);
            data.Save(true);
            return data;
        }
    }
}
