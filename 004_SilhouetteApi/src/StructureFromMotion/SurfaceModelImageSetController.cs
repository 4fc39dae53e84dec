/*
 * Exposes the version 4.0 HTTP endpoints for surface-model image sets under "image-set", all gated
 * on the SurfaceModelling license. A client creates a set, uploads images into it by index, then
 * confirms or cancels it, and the service tracks that progress in the set's state. Each action
 * rejects an empty Guid with 400 before anything else runs. It then hands the work to
 * ISurfaceModelImageSetService and lets GenerateActionResult turn the returned operation result
 * into the HTTP response.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.StructureFromMotion
{
    /// <summary>
    /// The license check on the class applies to every action. Each action adds its own rights or
    /// resource checks on top of it.
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/image-set")]
    [AuthorizeLicensedResource(LicensedFeature.SurfaceModelling)]
    public class SurfaceModelImageSetController : GaltetecApiController
    {
        /// <summary>
        /// All data access and state changes go through this service; the controller only validates
        /// input and maps results.
        /// </summary>
        private readonly ISurfaceModelImageSetService surfaceModelImageSetService;

        public SurfaceModelImageSetController(ISurfaceModelImageSetService surfaceModelImageSetService)
        {
            // A missing service fails construction at once instead of failing on the first
            // request.
            this.surfaceModelImageSetService = surfaceModelImageSetService ?? throw new ArgumentNullException(nameof(surfaceModelImageSetService));
        }

        /// <summary>
        /// Get an image set
        /// </summary>
        /// <param name="id">The id of the requested image set</param>
        /// <param name="includeImages">Should all the images be included too</param>
        /// <returns></returns>
        [HttpGet]
        [Route("{id}")]
        [AuthorizeSilhouetteResource(Authorization.ResourceType.ImageSet)]
        [ResponseType(typeof(SurfaceModelImageSetDto))]
        public IHttpActionResult Get(Guid id, [FromUri] bool includeImages)
        {
            // An empty Guid cannot name a stored set, so the request is refused without querying
            // the repository.
            if (id == default(Guid))
            {
                return this.BadRequest();
            }

            // includeImages comes from the query string. When it is false, the service does not
            // load or attach the image list.
            var operationResult = surfaceModelImageSetService.GetImageSet(id, includeImages);
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Create an image series in the database.
        /// </summary>
        /// <response code="200">Request has completed successfully</response>
        /// <response code="401">The user does not have the appropriate authorization.</response>
        /// <response code="500">An internal server error occurred.</response>
        /// <returns></returns>
        [HttpPost]
        [Route("")]
        [AuthorizeSilhouetteRights(ImagingRights.StartNewPatientCapture)]
        [ResponseType(typeof(SurfaceModelImageSetDto))]
        public IHttpActionResult CreateImageSet()
        {
            // There is no input: the service chooses the surface model version and the fiducial
            // type itself.
            var operationResult = surfaceModelImageSetService.CreateImageSet();
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Cancel an image set that is being processed
        /// </summary>
        [HttpPut]
        [Route("{id}/cancel")]
        [AuthorizeSilhouetteRights(ImagingRights.StartNewPatientCapture)]
        [AuthorizeSilhouetteResource(Authorization.ResourceType.ImageSet)]
        [ResponseType(typeof(void))]
        public IHttpActionResult CancelImageSet(Guid id)
        {
            // Same empty-Guid guard as Get, so a cancel never reaches the service with an id that
            // cannot match.
            if (id == default(Guid))
            {
                return this.BadRequest();
            }

            var operationResult = surfaceModelImageSetService.CancelImageSet(id);
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Create the image entry in the database
        /// </summary>
        [HttpPost]
        [Route("image")]
        [AuthorizeSilhouetteRights(ImagingRights.StartNewPatientCapture)]
        [AuthorizeSilhouetteResource(Authorization.ResourceType.Patient, ResourceIdentifierParameter = "patientId")]
        [ResponseType(typeof(SurfaceModelImageDto))]
        public async Task<IHttpActionResult> CreateImage(Guid patientId, Guid fiducialTypeId, Guid imageSetId, int imageIndex, [RawHttpRequestBody] byte[] jpgData)
        {
            // Every argument comes from the query string except jpgData, which is the raw request
            // body. Authorization checks the patient, not the set. imageIndex is not checked here;
            // the service rejects an index that is already taken in the set.
            if (patientId == default(Guid) || imageSetId == default(Guid) || jpgData is null)
            {
                return this.BadRequest();
            }

            // ConfigureAwait(false) lets the rest of the action resume on any thread, so it must
            // not depend on the request's synchronization context.
            var operationResult = await surfaceModelImageSetService.CreateImage(patientId, fiducialTypeId, imageSetId, imageIndex, jpgData).ConfigureAwait(false);
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Confirm the image set has been uploaded successfully
        /// </summary>
        [HttpPut]
        [Route("{id}/confirm")]
        [AuthorizeSilhouetteRights(ImagingRights.StartNewPatientCapture)]
        [AuthorizeSilhouetteResource(Authorization.ResourceType.ImageSet)]
        [ResponseType(typeof(void))]
        public IHttpActionResult ConfirmImageSet(Guid id, [FromUri] bool hasUploadError)
        {
            // hasUploadError is passed to the service, which uses it to move a Pending or Done set
            // into Error instead of its normal next state.
            if (id == default(Guid))
            {
                return this.BadRequest();
            }

            var operationResult = surfaceModelImageSetService.ConfirmImageSet(id, hasUploadError);
            return GenerateActionResult(operationResult);
        }
    }
}
