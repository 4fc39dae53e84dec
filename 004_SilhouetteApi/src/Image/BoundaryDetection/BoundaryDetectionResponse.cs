/*
 * Result of boundary detection: whether it worked, the outline points and a processing message.
 */
using System.Drawing;
using Silhouette.Api.Image.Dtos;

namespace Silhouette.Api.Image.BoundaryDetection
{
    public class BoundaryDetectionResponse
    {
        public bool Success { get; set; }
        public OutlineDto Outline { get; set; }
        public string ProcessingMessage { get; set; }
    }
}
