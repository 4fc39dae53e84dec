using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Silhouette.Api.Infrastructure;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Microsoft.Web.Http;

namespace Silhouette.Api.Admin
{
    public class LicenseUpdateRequest
    {
        public string ClientCode { get; set; }
    }

    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/license")]
    public class LicenseController : GaltetecApiController
    {
        private readonly ILicenseService licenseService;

        public LicenseController(ILicenseService licenseService)
        {
            this.licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
        }

        /// <summary>
        /// Left open to callers who have not signed in. A null request body makes reading
        /// ClientCode throw.
        /// </summary>
        [Route("automatic-update")]
        [HttpPost]
        public IHttpActionResult AutomaticUpdate([FromBody] LicenseUpdateRequest request)
        {
            // This route no longer has Administrator permission so that we can get license updates the first time someone starts using the product after midnight.
            // The session is not authorized at the time the product starts, waiting for the user to enter credentials on the authentication page.

            var licenceUpdateResult = licenseService.PerformAutomaticLicenseUpdate(request.ClientCode);
            return Ok(licenceUpdateResult);
        }

        [Route("manual-update")]
        [HttpPost]
        public IHttpActionResult ManualUpdate([RawHttpRequestBody] byte[] newLicense)
        {
            if (newLicense == null)
            {
                return BadRequest();
            }

            var licenseUpdateResult = licenseService.PerformManualLicenseUpdate(newLicense);
            return Ok(licenseUpdateResult);
        }

        [Route("generate-request")]
        [HttpGet]
        public HttpResponseMessage GenerateRequest([FromUri] LicenseUpdateRequest request)
        {
            var operationResult = licenseService.GenerateLicenseRequest(request?.ClientCode);
            // Any failure becomes a bare 400 with no body, so the service's message is not passed
            // to the client.
            if (!operationResult.Success)
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
            
            // Sends the file bytes unchanged as a download attachment with a fixed file name.
            var content = new System.Net.Http.ByteArrayContent(operationResult.Result.LicenseRequestFileData);
            return GetResponseWithAttachment(content, "SilhouetteLicenseRequest.txt");
        }
    }
}
