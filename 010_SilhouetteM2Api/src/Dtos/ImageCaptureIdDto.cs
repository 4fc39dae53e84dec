/*
 * Wraps a single image capture id; ImagesAssignedDto carries a list of these.
 */
using System;

namespace Silhouette.M2.Api.Dtos
{
    public class ImageCaptureIdDto
    {
        public Guid Id { get; set; }
    }
}
