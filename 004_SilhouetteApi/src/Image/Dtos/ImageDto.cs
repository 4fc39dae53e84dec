using System;
using NodaTime;
using Silhouette.Api.StructureFromMotion;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.Api.Image.Dtos
{
    /// <summary>
    /// Image details returned to clients, with outlines, rulers and optional structure-from-motion
    /// and mobile 2D data.
    /// </summary>
    public sealed class ImageDto : IMaybeVersioned
    {
        public StructureFromMotionDataDto StructureFromMotionData { get; set; }

        public Mobile2DImageDataDto Mobile2DImageData { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the image.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to use tracing on this wound image.
        /// </summary>
        public bool AllowTracing { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this wound image has laser detection results.
        /// </summary>
        public bool HasLaserDetection { get; set; }

        /// <summary>
        /// Gets or sets the state of the image, which denotes its' location.
        /// </summary>
        public AssessmentImageState State { get; set; }

        /// <summary>
        /// Gets or sets a description of the image.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the date the image was taken by a user.
        /// </summary>
        public OffsetDateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the outlines for the image.
        /// </summary>
        public OutlineDto[] Outlines { get; set; }

        /// <summary>
        /// Gets or sets the ruler points for the image.
        /// </summary>
        public RulerDto[] Rulers { get; set; }

        /// <summary>
        /// Gets or sets the width of the image (pixels).
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the image (pixels).
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the version of the image. Should only have a
        /// value when doing updates where the client must specify the version.
        /// </summary>
        public long? Version { get; set; }

        /// <summary>
        /// Gets or sets the type of image.
        /// </summary>
        public ImageType ImageType { get; set; }

        /// <summary>
        /// Holds basic structure from motion details for the image.
        /// </summary>
        public class StructureFromMotionDataDto
        {
            /// <summary>
            /// The id of the image set being used for surface modelling associated with this image.
            /// May be empty.
            /// </summary>
            public Guid ImageSetId { get; set; }

            /// <summary>
            /// Whether the image set has been accepted by the user for the associated image.
            /// </summary>
            public bool ImageSetAcceptedByUser { get; set; }

            /// <summary>
            /// The current status of the image set associated with this image.
            /// </summary>
            public SurfaceModelImageSetStatus Status { get; set; }

            /// <summary>
            /// Result status code that surface modelling came back with.
            /// </summary>
            public SurfaceModellingResult? SurfaceModellingResult { get; set; }

            /// <summary>
            /// Holds the number of images that are pending upload and batch-processing.
            /// </summary>
            public int PendingProcessingImageCount { get; set; }

            /// <summary>
            /// Holds the number of images that have been uploaded and recieved by the api.
            /// </summary>
            public int UploadedImageCount { get; set; }
        }
    }
}
