/*
 * Job that runs fiducial detection for one image capture by id.
 */
using System;

namespace Silhouette.Api.Image
{
    public interface IFiducialDetectionJob
    {
        void DetectFiducial(Guid imageCaptureId);
    }
}
