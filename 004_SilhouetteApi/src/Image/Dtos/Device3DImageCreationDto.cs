/*
 * Upload payload for a capture: the main image plus its surface model image set, detected fiducial
 * and matching results.
 */
using Silhouette.Api.StructureFromMotion;

namespace Silhouette.Api.Image.Dtos
{
    public class Device3DImageCreationDto
    {
        public ImageCaptureDto MainImage { get; set; }

        public SurfaceModelImageSetCreationDto SurfaceModelImageSet { get; set; }
        public DetectedFiducialDto DetectedFiducial { get; set; }
        public SurfaceModelMatchingResultsDto SurfaceModelMatchingResults { get; set; }
    }
}
