using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Authorization;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Represents a REST controller for Mobile2D Imaging operations
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/mobile2d-capture")]
    [AuthorizeLicensedResource(LicensedFeature.StarCapture)]
    public class Mobile2DController : GaltetecApiController
    {
        private readonly IMobile2DService mobile2DService;

        /// <summary>
        /// Initialises a new instance of the Mobile2DController class
        /// </summary>
        /// <param name="mobile2DService">Handles Mobile2DImageData entities and their images</param>
        public Mobile2DController(IMobile2DService mobile2DService)
        {
            this.mobile2DService = mobile2DService ?? throw new ArgumentNullException(nameof(mobile2DService));
        }

        /// <summary>
        /// Get the Mobile2DImageData for the specified id
        /// </summary>
        /// <param name="id">Unique id for the Mobile2DImageData</param>
        [HttpGet, Route("{id:guid}")]
        [AuthorizeSilhouetteResource(ResourceType.Mobile2DImageData)]
        [ResponseType(typeof(Mobile2DImageDataDto))]
        public IHttpActionResult GetImageData(Guid id)
        {
            var result = mobile2DService.GetImageData(id);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Creates new Mobile2DImageData
        /// </summary>
        [HttpPost, Route("")]
        [AuthorizeSilhouetteRights(ImagingRights.Capture)]
        [ResponseType(typeof(Mobile2DImageDataDto))]
        public IHttpActionResult CreateImageData()
        {
            var result = mobile2DService.CreateImageData();
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Saves the image content that the Mobile2DImageData references
        /// </summary>
        /// <param name="id">Unique id for the Mobile2DImageData</param>
        /// <param name="patientId">Unique id for the patient that the Mobile2DImageData relates to</param>
        /// <param name="fiducialTypeId">Unique id for the fiducial type that is being measured</param>
        /// <param name="imageContent">The image content data</param>
        [HttpPost, Route("{id:guid}/image")]
        [AuthorizeSilhouetteRights(ImagingRights.Capture)]
        [AuthorizeSilhouetteResource(ResourceType.Patient, ResourceIdentifierParameter = "patientId")]
        [ResponseType(typeof(ImageDto))]
        public async Task<IHttpActionResult> SaveMobile2DImage(
            Guid id, Guid patientId, Guid fiducialTypeId, [RawHttpRequestBody]byte[] imageContent)
        {
            // An empty patient id is rejected here with a field error before the service is
            // called.
            if (patientId == Guid.Empty)
            {
                var errorResult = OperationResult.Error(
                    OperationStatus.BadRequest, new OperationError("patientId", "A patient ID must be provided."));
                return GenerateActionResult(errorResult);
            }

            // The raw request body is passed on unchanged as the image content.
            var result = await mobile2DService.SaveMobile2DImage(patientId, id, fiducialTypeId, imageContent);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Changes the state of the image data to confirmed, indicating that the data is valid
        /// </summary>
        /// <param name="id">Unique id for the Mobile2DImageData</param>
        [HttpPut, Route("{id:guid}/confirm")]
        [AuthorizeSilhouetteRights(ImagingRights.Capture)]
        [AuthorizeSilhouetteResource(ResourceType.Mobile2DImageData)]
        [ResponseType(typeof(Mobile2DImageDataDto))]
        public IHttpActionResult ConfirmMobile2DImageData(Guid id)
        {
            var result = mobile2DService.ConfirmImageData(id);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Changes the state of the image data to cancelled, this should be called when a captures set is cancelled/deleted
        /// </summary>
        /// <param name="id">Unique id for the Mobile2DImageData</param>
        [HttpPut, Route("{id:guid}/cancel")]
        [AuthorizeSilhouetteRights(ImagingRights.Capture)]
        [AuthorizeSilhouetteResource(ResourceType.Mobile2DImageData)]
        [ResponseType(typeof(Mobile2DImageDataDto))]
        public IHttpActionResult CancelMobile2DImageData(Guid id)
        {
            var result = mobile2DService.CancelImageData(id);
            return GenerateActionResult(result);
        }
    }
}
