using System;

namespace Silhouette.Api.Image.Dtos
{
    /// <summary>
    /// A request to replicate a specified image.
    /// </summary>
    public class ImageReplicationRequest
    {
        /// <summary>
        /// The amount of requested replicated images.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// The source image to replicate.
        /// </summary>
        public Guid SourceImageId { get; set; }
    }
}
