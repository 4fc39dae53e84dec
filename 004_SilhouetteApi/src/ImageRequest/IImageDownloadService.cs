/*
 * Requests a download of one image capture, identified by Guid.
 */
using System;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.ImageRequest
{
    public interface IImageDownloadService
    {
        OperationResult RequestImageDownload(Guid imageCaptureId);
    }
}
