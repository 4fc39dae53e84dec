using System;
using System.Collections.Generic;
using System.Drawing;

using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for the fiducial detected in an image capture.
    /// </summary>
    public interface IDetectedFiducialRepository
    {
        /// <summary>
        /// Returns the detected fiducial for the specified image capture.
        /// </summary>
        DetectedFiducial GetByImageCaptureId(Guid imageCaptureId);

        /// <summary>
        /// Coordinates are doubles while the outline points are single-precision PointF values, so
        /// any conversion between them happens in the caller or the implementation.
        /// </summary>
        DetectedFiducial Create(Guid imageCaptureId, (double X, double Y) center, (double X, double Y) edge1, (double X, double Y) edge2, List<PointF> points);
    }
}
