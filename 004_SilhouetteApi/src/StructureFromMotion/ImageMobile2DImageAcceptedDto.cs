/*
 * Identifies an accepted 2D image by patient, capture and image data ids.
 */
using System;

namespace Silhouette.Api.StructureFromMotion;

public class ImageMobile2DImageAcceptedDto
{
    public Guid PatientId { get; set; }

    public Guid ImageCaptureId { get; set; }

    public Guid ImageDataId { get; set; }
}
