/*
 * Exposes a version 4.0 POST endpoint at sdr/patient that takes the raw request body as image
 * bytes. It requires authorization on the patient named by patientId and passes the patient id,
 * the optional image id and the bytes to the SDR service. The service's OperationResult is turned
 * into the HTTP response.
 */
using Microsoft.Web.Http;

using Silhouette.Api.Authorization;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;

using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Silhouette.Api.Image
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/sdr")]
    public class SdrController : GaltetecApiController
    {
        private readonly ISdrService sdrService;

        public  SdrController(ISdrService sdrService)
        {
            this.sdrService = sdrService ?? throw new ArgumentNullException(nameof(sdrService));
        }

        /// <summary>
        /// Authorization reads the patient from the patientId parameter before the action body
        /// runs.
        /// </summary>
        [HttpPost, Route("patient")]
        [AuthorizeSilhouetteResource(ResourceType.Patient, ResourceIdentifierParameter = "patientId")]
        public async Task<IHttpActionResult> PostImageSdr(
            Guid patientId,
            [RawHttpRequestBody] byte[] jpgContent,
            Guid? imageId = null)
        {
           
            // An empty patient id is rejected as UnprocessableInput before the service is called,
            // so no image is stored for it.
            if (patientId == Guid.Empty)
            {
                var result = OperationResult.Error(OperationStatus.UnprocessableInput, new OperationError(nameof(patientId), "A patient ID must be provided."));
                return GenerateActionResult(result);
            }
            

            // An imageId left out of the request reaches the service as null.
            var operationResult = await this.sdrService.SaveImageSdr(patientId, imageId, jpgContent).ConfigureAwait(false);
            return GenerateActionResult(operationResult);
        }
    }
}
