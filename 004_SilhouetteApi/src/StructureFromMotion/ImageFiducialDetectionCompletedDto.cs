/*
 * Reports fiducial detection for one image of a capture, with a FiducialDetectionResult status and
 * an acceptance flag but no retry flag.
 */
using System;

namespace Silhouette.Api.StructureFromMotion;

public class ImageFiducialDetectionCompletedDto
{
    public Guid                 PatientId      { get; set; }

    public Guid                 ImageCaptureId { get; set; }

    public Guid                 ImageDataId    { get; set; }

    public FiducialDetectionResult Status         { get; set; }

    public bool                 Accepted       { get; set; }
}
