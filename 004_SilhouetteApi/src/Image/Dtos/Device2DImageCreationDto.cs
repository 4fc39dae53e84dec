/*
 * Upload payload grouping an image capture with its mobile 2D image data and detected fiducial.
 */
using Silhouette.Api.StructureFromMotion;

namespace Silhouette.Api.Image.Dtos
{
    public class Device2DImageCreationDto
    {
        public ImageCaptureDto ImageCapture { get; set; }
        public Mobile2DImageDataDto Mobile2DImageData { get; set; }
        public DetectedFiducialDto DetectedFiducial { get; set; }
    }
}
