using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for the log of outline detection runs.
    /// </summary>
    public interface IOutlineDetectionRepository
    {
        /// <summary>
        /// Provides a log entry for a completed outline detection.
        /// </summary>
        OutlineDetectionLog CreateOutlineDetectionLogEntry(Guid imageCaptureId, byte[] regionOfInterest, byte[] outline, int status, string settings, ConfigurationConstants.BoundaryDetectionMethod boundaryDetectionMethod);
    }
}
