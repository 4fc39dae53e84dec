using System;
using System.Collections.Generic;

namespace Silhouette.M2.Api.Dtos
{
    /// <summary>
    /// Model used for sending SignalR events for the Image Capture being assigned to a patient
    /// </summary>
    public class ImagesAssignedDto
    {
        private IList<ImageCaptureIdDto> imageCaptureIds;

        public Guid PatientId { get; set; }

        public IList<ImageCaptureIdDto> Images
        {
            // Never returns null; an unset list reads as an empty array, which is fixed size, so
            // Add on it throws.
            get => imageCaptureIds ?? new ImageCaptureIdDto[0];
            set => imageCaptureIds = value;
        }
    }
}
