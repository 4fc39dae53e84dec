using System;
using NodaTime;
using Silhouette.Common.Util;

namespace Silhouette.Api.Image.Dtos
{
    public class ImageCaptureDto
    {
        /// <summary>
        /// Gets or sets the unique identifier for the image capture.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets a value representing the identification of the user who took the image.
        /// </summary>
        public Guid CapturedById { get; set; }

        /// <summary>
        /// Gets or sets a value representing the identification of the patient owning this image.
        /// </summary>
        public Guid PatientId { get; set; }

        /// <summary>
        /// Gets or sets the creation date of the image.
        /// </summary>
        public OffsetDateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the type of image.
        /// </summary>
        public ImageType ImageType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this image is traceable.
        /// </summary>
        /// <remarks>
        /// Traceable refers to the ability to make measurements on a wound capture.
        /// </remarks>
        public bool IsTraceable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this image should be visible within the bucket.
        /// </summary>
        public bool ShowInBucket { get; set; }

        /// <summary>
        /// Gets or sets the width of the main image (in pixels).
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the heigth of the main image (in pixels)
        /// </summary>
        public int Height { get; set; }
    }
}
