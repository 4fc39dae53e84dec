/*
 * Request body carrying the client's outline points for boundary detection.
 */
using Silhouette.Api.Image.Dtos;

namespace Silhouette.Api.Image.BoundaryDetection
{
    public class BoundaryDetectionRequest
    {
        public OutlineDto Outline { get; set; }
    }
}
