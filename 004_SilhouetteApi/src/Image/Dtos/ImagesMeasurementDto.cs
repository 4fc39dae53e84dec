/*
 * Holds an array of image DTOs as a single payload.
 */
namespace Silhouette.Api.Image.Dtos
{
    public class ImagesMeasurementDto
    {
        public ImageDto[] Images { get; set; }
    }
}
