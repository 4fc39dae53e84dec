/*
 * Serves version 4.0 image endpoints: rendering an image, reading details, deleting, moving,
 * detecting a boundary and replicating a capture. Get hands its query options to the image
 * exporter. When the capture is unavailable, Get maps the state to a 404 with a JSON reason.
 * Otherwise it runs the exporter's writer into a memory buffer and returns the bytes with cache
 * and content headers. The other actions pass their arguments to the image service or the boundary
 * detection service and turn the operation result into an HTTP result through
 * GenerateActionResult. The controller's only state is the three injected services.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using log4net;
using Microsoft.Web.Http;
using Newtonsoft.Json;
using Silhouette.Api.Authorization;
using Silhouette.Api.Http;
using Silhouette.Api.Image.BoundaryDetection;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.DataAccess.Domain;
using OperationHandling = Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Image
{
    [RoutePrefix("v{version:apiVersion}/image")]
    [ApiVersion("4.0")]
    public class ImageController : GaltetecApiController
    {
        /// <summary>
        /// Shared by all instances; only the catch block in Get writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImageController));
        private readonly IBoundaryDetectionService boundaryDetectionService;
        private readonly IImageExporter imageExporter;
        private readonly IImageService imageService;

        public ImageController(IImageService imageService, IImageExporter imageExporter, IBoundaryDetectionService boundaryDetectionService)
        {
            // Null dependencies are rejected at construction, so the actions call the services
            // without checking them.
            this.imageService = imageService ?? throw new ArgumentNullException(nameof(imageService));
            this.imageExporter = imageExporter ?? throw new ArgumentNullException(nameof(imageExporter));
            this.boundaryDetectionService = boundaryDetectionService ?? throw new ArgumentNullException(nameof(boundaryDetectionService));
        }

        [AuthorizeSilhouetteResource(ResourceType.Image)]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage Get([FromUri(Name = "")] ImageOptions imageOptions)
        {
            // Everything, including the two exceptions thrown from the switch below, ends in the
            // catch block, so those exceptions become a logged bare 500 rather than reaching the
            // client.
            try
            {
                // Options are bound from the query string with an empty prefix, so this means no
                // id was supplied. The exporter throws ArgumentException in that case, and
                // checking here turns it into a 400 instead of a 500.
                if (!imageOptions.Id.HasValue)
                {
                    return new HttpResponseMessage(HttpStatusCode.BadRequest);
                }

                var exportResult = this.imageExporter.ExportImage(imageOptions);

                // A failed result carries only a State that explains why no image was produced.
                if (!exportResult.Success)
                {
                    switch (exportResult.State)
                    {
                        // return a 404 for an invalid capture state.
                        case ImageCaptureState.NotFound:
                        // NotYetUploaded and Deleted are also 404s; the body's Reason lets a
                        // client tell them apart from NotFound.
                        case ImageCaptureState.NotYetUploaded:
                        case ImageCaptureState.Deleted:
                            return CreateImageNotFoundResponse(exportResult.State);

                        // we shouldn't reach here
                        case ImageCaptureState.Valid:
                            // A failed result with a Valid state contradicts how the exporter
                            // builds its results; the outer catch turns this into a 500.
                            throw new InvalidOperationException("Invalid capture state");

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // The whole encoded image is buffered before responding. The exporter's
                // FileGenerator disposes its bitmap after writing, so it is invoked exactly once
                // here.
                var imageStream = new System.IO.MemoryStream();
                exportResult.Response.FileGenerator(imageStream);

                // ToArray copies the buffer's written bytes; the max age comes from the options,
                // see CalculateCacheMaxAgeForImage.
                var httpResponse = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new ByteArrayContent(imageStream.ToArray())
                }
                .WithMaxAge(CalculateCacheMaxAgeForImage(imageOptions));

                // The exporter supplies either image/png or image/jpeg.
                httpResponse.Content.Headers.ContentType = new MediaTypeHeaderValue(exportResult.Response.ContentType);

                // set the HTTP Content-Type and Content-Disposition headers
                if (!string.IsNullOrEmpty(exportResult.Response.BrowserFilename))
                {
                    // The exporter sets a filename only when Export is true, so only exports
                    // download as attachments; other requests have no Content-Disposition.
                    httpResponse.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = exportResult.Response.BrowserFilename
                    };
                }

                return httpResponse;
            }
            catch (Exception e)
            {
                Log.Error("Error generating image", e);
                // The failure response has no body; details go only to the log.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        [AuthorizeSilhouetteResource(ResourceType.Image)]
        [Route("{id:Guid}/details")]
        [HttpGet]
        public IHttpActionResult GetDetails(Guid id)
        {
            var operationResult = imageService.GetImageDetails(id);

            return this.GenerateActionResult(operationResult);
        }

        [AuthorizeSilhouetteResource(ResourceType.Image)]
        [Route("{id:Guid}")]
        [HttpDelete]
        public IHttpActionResult Delete(Guid id, [FromBody] DeleteImageDto imageDelete)
        {
            // The body is passed on as given, even when null; any validation is left to the
            // service.
            var result = imageService.DeleteImage(id, imageDelete);

            return GenerateActionResult(result);
        }

        [AuthorizeSilhouetteRights(OrganizationRights.Default_Write)]
        [Route("{id:Guid}/move")]
        [HttpPut]
        public async Task<IHttpActionResult> MoveImage(Guid id, [FromBody] MoveImageDto imageMove)
        {
            // A missing or unparseable body binds as null and is reported as a validation error on
            // the imageMove field. This action checks rights only, not the image resource.
            if (imageMove == null)
            {
                var errorResult = OperationHandling.OperationResult.Error(OperationHandling.OperationStatus.ErrorValidation, new OperationHandling.OperationError("imageMove", "An image move action must be provided."));
                return GenerateActionResult(errorResult);
            }

            var result = await imageService.MoveImage(id, imageMove);

            return GenerateActionResult(result);
        }

        [AuthorizeSilhouetteResource(ResourceType.Image)]
        [HttpPost]
        [Route("{id:Guid}/detectboundary")]
        public IHttpActionResult DetectBoundary(Guid id, [FromBody] BoundaryDetectionRequest request)
        {
            // With no body, the DetectBoundaryML path runs on the id alone; a supplied request
            // selects DetectBoundary with its parameters.
            var result = request == null ? boundaryDetectionService.DetectBoundaryML(id) : boundaryDetectionService.DetectBoundary(id, request);

            return this.GenerateActionResult(result);
        }

        /// <summary>
        ///     Replicates an ImageCapture i.e. high resolution wound image
        /// </summary>
        /// <param name="id">The id of the image to replicate</param>
        /// <param name="replicationImage">Image replication request</param>
        /// <returns>Response containing the replication image information</returns>
        [AuthorizeSilhouetteResource(ResourceType.Image)]
        [AuthorizeSilhouetteRights(AssessmentRights.Measure_Read)]
        [HttpPost]
        [Route("{id:Guid}/replicate")]
        [ResponseType(typeof(ImageReplicationResponse))]
        public IHttpActionResult ReplicateImage(Guid id, [FromBody] ImageReplicationRequest replicationImage)
        {
            // Same null-body rule as MoveImage, reported under the replicationImage field.
            if (replicationImage == null)
            {
                var errorResult = OperationHandling.OperationResult.Error(OperationHandling.OperationStatus.ErrorValidation,
                    new OperationHandling.OperationError("replicationImage", "A replication image must be provided.")
                );
                return GenerateActionResult(errorResult);
            }

            var result = imageService.ReplicateImage(id, replicationImage);

            return GenerateActionResult(result);
        }

        private static HttpResponseMessage CreateImageNotFoundResponse(ImageCaptureState resultState)
        {
            var response = new HttpResponseMessage(HttpStatusCode.NotFound);
            // Reason is the enum's integer value, so clients receive a number rather than the
            // state name.
            var result = new ImageNotFoundDto { Reason = (int)resultState };
            // Uses the shared JSON settings; no media type is set explicitly, so StringContent's
            // default applies.
            response.Content = new StringContent(JsonConvert.SerializeObject(result, JsonConfiguration.JsonSettings.Value));
            return response;
        }

        /// <summary>
        /// Three outcomes: connect mode gives zero, any drawn overlay gives null, and anything else
        /// gives one hour. For example, DrawRulers=true outside connect mode yields null, while a
        /// plain image yields 1h.
        /// </summary>
        private static TimeSpan? CalculateCacheMaxAgeForImage(ImageOptions imageOptions)
        {
            // We need to disable caching when in connect mode or when outlines etc. can be drawn on the image
            return ApiSettings.IsConnect ? TimeSpan.Zero :
                imageOptions.DrawOutlines || imageOptions.DrawAxes || imageOptions.DrawRulers ? (TimeSpan?)null : TimeSpan.FromHours(1);
        }
    }
}
