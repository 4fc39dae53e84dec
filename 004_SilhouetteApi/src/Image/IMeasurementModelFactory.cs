using System;
using Silhouette.Processing.SurfaceModelling;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Represents a factory responsible for creating measurement models from <see cref="IMeasurementService" />.
    /// </summary>
    public interface IMeasurementModelFactory
    {
        /// <summary>
        /// Builds the scan data model used to measure the given image.
        /// </summary>
        IScanDataModel GetMeasurementModel(Guid imageId);
    }
}
