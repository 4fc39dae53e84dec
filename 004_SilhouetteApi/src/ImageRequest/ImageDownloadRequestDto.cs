/*
 * Body of an image download request, where an absent ImageId binds as Guid.Empty.
 */
using System;

namespace Silhouette.Api.ImageRequest
{
    public sealed class ImageDownloadRequestDto
    {

        public Guid ImageId { get; set; }
    }
}
