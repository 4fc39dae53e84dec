using System;
using System.Collections.Generic;

namespace Silhouette.Api.Image.Dtos
{
    /// <summary>
    /// A response to a replication request.
    /// </summary>
    public class ImageReplicationResponse
    {
        /// <summary>
        /// The source image id which was rplicated by another device.
        /// </summary>
        public Guid SourceImageId { get; set; }

        /// <summary>
        /// The image ids of the newly created replicated records.
        /// </summary>
        public List<Guid> ReplicatedImageIds { get; set; }
    }
}
