/*
 * Transfer shape for mobile 2D image data: status, optional image capture link, user acceptance,
 * fiducial type and optional scale.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image.Dtos
{
    public class Mobile2DImageDataDto
    {
        public Guid Id { get; set; }
        public Mobile2DImageStatus Status { get; set; }
        public Guid? ImageCaptureId { get; set; }
        public bool AcceptedByUser { get; set; }
        public Guid FiducialTypeId { get; set; }
        public double? ImageScale { get; set; }
    }
}
