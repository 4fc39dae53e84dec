/*
 * Handles POST v4.0/imagedownloadrequest, which is hidden from API descriptions, asking the
 * download service to mark an image for download and returning its operation result.
 */
using System;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using log4net;
using Microsoft.Web.Http;
using Silhouette.Api.Config;

namespace Silhouette.Api.ImageRequest
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/imagedownloadrequest")]
    public class ImageDownloadRequestController : GaltetecApiController
    {
        private readonly IImageDownloadService imageDownloadService;
        private readonly IApplicationSettings applicationSettings;

        public ImageDownloadRequestController(
            IImageDownloadService imageDownloadService,
            IApplicationSettings applicationSettings)
        {
            this.imageDownloadService = imageDownloadService ?? throw new ArgumentNullException(nameof(imageDownloadService));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        [Route("")]
        [HttpPost]
        public IHttpActionResult ImageDownload(ImageDownloadRequestDto requestDto)
        {
            // The null check comes first, so a missing body gives 400 in every mode, and only a
            // present body reaches the mode check.
            if (requestDto == null) return this.BadRequest("No image id provided");
            // When ApplicationMode.IsConnect() is false, the request is refused with 403 before
            // the service is called.
            if (!applicationSettings.ApplicationMode.IsConnect()) return this.StatusCode(HttpStatusCode.Forbidden);
            var result = imageDownloadService.RequestImageDownload(requestDto.ImageId);

            return GenerateActionResult(result);
        }
    }
}
