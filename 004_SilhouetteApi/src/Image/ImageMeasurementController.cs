using System;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Authorization;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image
{
    [RoutePrefix("v{version:apiVersion}")]
    [ApiVersion("4.0")]
    public class ImageMeasurementController : GaltetecApiController
    {
        private readonly IImageService imageService;

        public ImageMeasurementController(IImageService imageService)
        {
            this.imageService = imageService ?? throw new ArgumentNullException(nameof(imageService));
        }

        /// <summary>
        ///     Calculates image measurements for a single image
        /// </summary>
        /// <param name="id">The identity of the image on which measurements will be calculated</param>
        /// <param name="model">The <see cref="ImageDto" /> object defining the Outlines and Rulers on which measurements will be calculated.</param>
        [Route("image/{id}/measure")]
        [AuthorizeSilhouetteRights(AssessmentRights.Measurement_Write)]
        [AuthorizeSilhouetteResource(ResourceType.Image)]
        [HttpPost]
        [ResponseType(typeof(ImageDto))]
        public IHttpActionResult Post([FromUri] Guid id, [FromBody] ImageDto model)
        {
            // The route id must match the body id, so the measurements cannot be computed for a
            // different image than the one authorised.
            if (model == null || id != model.Id)
            {
                return BadRequest();
            }

            // The outlines and rulers in the body define what is measured.
            var result = imageService.CalculateMeasurementsForSingleImage(model);

            return this.GenerateActionResult(result);
        }
    }
}
