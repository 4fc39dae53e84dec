/*
 * Exposes version 4.0 HTTP endpoints for attribute files: a POST that streams the raw request body
 * into the file service, a GET that returns a stored file's bytes, and a GET that returns its
 * thumbnail. Full-file downloads take the stream from the service but the stored name and MIME
 * type from the domain record. For both downloads, a service status of NotFound maps to 404 and
 * any other unsuccessful result maps to 500.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Http;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AttributeFile
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/attributefile")]
    public sealed class AttributeFileController : GaltetecApiController
    {
        private readonly IAttributeFileService attributeFileService;

        public AttributeFileController(IAttributeFileService attributeFileService)
        {
            this.attributeFileService = attributeFileService ?? throw new ArgumentNullException(nameof(attributeFileService));
        }

        [HttpPost]
        [Route]
        public async Task<IHttpActionResult> Post([FromUri] string fileName, [FromUri] System.Guid attributeTypeId, [FromUri] System.Guid? patientId = null)
        {
            // The body is not buffered here: the service receives a callback and decides when to
            // copy the request content into the stream it supplies. The upload MIME type is read
            // from the request's Content-Type header, so a request without that header throws when
            // ContentType is null.
            var result = await attributeFileService.UploadAsync(attributeTypeId, patientId, fileName, Request.Content.Headers.ContentType.MediaType, async (stream) =>
            {
                await Request.Content.CopyToAsync(stream);
            });
            
            return GenerateActionResult(result);
        }

        [HttpGet]
        [Route("{id}")]
        public HttpResponseMessage GetById(System.Guid id, [FromUri] string filename = null)
        {
            // The domain record is loaded first so that a missing id returns 404 without calling
            // the service, and so that its FileName and MimeType are available for the response
            // headers.
            var file = Silhouette.DataAccess.Domain.AttributeFile.Load(id);
            if (file == null) { return new HttpResponseMessage(HttpStatusCode.NotFound); }

            var fileResult = attributeFileService.Get(id);

            if (fileResult.Status == Silhouette.Common.OperationHandling.OperationStatus.NotFound)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            
            if (!fileResult.Success)
            {
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

            var response = new HttpResponseMessage(HttpStatusCode.Accepted);
            response.Content = new StreamContent(fileResult.Result);
            // A non-empty filename query value makes the file display inline under that name;
            // without one, the file is an attachment named after the stored file. An empty string
            // still yields attachment, but because it is non-null it also becomes the FileName
            // itself.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue(string.IsNullOrEmpty(filename) ? "attachment" : "inline")
            {
                FileName = filename ?? file.FileName
            };

            response.Content.Headers.ContentType = new MediaTypeHeaderValue(file.MimeType);

            return response;
        }

        [HttpGet]
        [Route("thumbnail/{id}")]
        public HttpResponseMessage GetThumbnail(System.Guid id)
        {
            var fileResult = attributeFileService.GetThumbnailStream(id);

            if (fileResult.Status == Silhouette.Common.OperationHandling.OperationStatus.NotFound)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            
            if (!fileResult.Success)
            {
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

            var response = new HttpResponseMessage(HttpStatusCode.OK);

            response.Content = new StreamContent(fileResult.Result);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpg");
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline");
            response.Headers.CacheControl = HeaderFactory.CreateMaxAgeCacheControlHeader(TimeSpan.FromDays(90));
            return response;
        }
    }
}
