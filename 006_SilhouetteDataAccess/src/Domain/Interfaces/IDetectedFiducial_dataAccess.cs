using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for detected fiducial rows. The query returns a single row per image
    /// capture, not a list.
    /// </summary>
    public interface IDetectedFiducial_dataAccess : IDataAccessBase<DetectedFiducial_rowdata>
    {
        /// <summary>
        /// Selects detected fiducials by the specified image capture identifier.
        /// </summary>
        /// <param name="imageId">The image identifier.</param>
        /// <returns>The matching <see cref="DetectedFiducial_rowdata"/> instance.</returns>
        DetectedFiducial_rowdata SelectByImageCaptureId(Guid imageId);
    }
}
