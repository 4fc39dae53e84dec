using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api.ClinicalExport
{
    /// <summary>
    /// Exposed only under API version 4.0. Both actions require the licensed feature and the
    /// clinical export right.
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/clinicalexport")]
    public class ClinicalExportController : GaltetecApiController
    {
        private readonly IClinicalExportService clinicalExportService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public ClinicalExportController(
            IClinicalExportService clinicalExportService,
            IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.clinicalExportService = clinicalExportService ?? throw new ArgumentNullException(nameof(clinicalExportService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }

        /// <summary>
        /// Lists the available Clinical Export types
        /// </summary>
        [HttpGet]
        [Route("types")]
        [AuthorizeLicensedResource(LicensedFeature.Accounting)]
        [AuthorizeSilhouetteRights(AssessmentRights.ClinicalExportUserPermission)]
        public IHttpActionResult GetClinicalExportTypes()
        {
            var result = clinicalExportService.GetClinicalExportTypes();

            return GenerateActionResult(result);
        }

        /// <summary>
        /// Downloads an export file.
        /// </summary>
        /// <remarks>
        /// Gets the user's clinic and user ID from the claims principal, which is in the authorization header.
        /// </remarks>
        /// <param name="id">Identifies the export data. Gets the clinic and user IDs from the authorization header.</param>
        [HttpGet]
        [Route("download/{id}")]
        [AuthorizeLicensedResource(LicensedFeature.Accounting)]
        [AuthorizeSilhouetteRights(AssessmentRights.ClinicalExportUserPermission)]
        [ClinicalExportDeleteFile]
        public async Task<HttpResponseMessage> GetClinicalExport(Guid id)
        {
            // Gracefully handle if this fails somehow
            var claims = claimsPrincipalProvider.GetClaimsPrincipal();
            // Returns a 500 when no principal is available, because the clinic and user IDs needed
            // for the lookup come only from the claims.
            if (claims == null)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }

            IOperationResult<ClinicalExportFileResponse> result = await clinicalExportService.GetClinicalExportFileAsync(claims.ClinicId, claims.UserId, id);
            // This covers three failure cases: an operation failure, missing data, and a file
            // response that reports it did not succeed. All three return 400.
            if (result.IsFailure || result.Data == null || !result.Data.Succeeded)
            {
                if (result.IsFailure)
                {
                    // Only the first error is checked for not-found. If it is not-found, its
                    // message is returned on its own. Otherwise every error message is joined into
                    // one response.
                    OperationError failureMessage = result.FailureDetails.Errors[0];
                    string responseFailureMessage;

                    if (failureMessage.ErrorCode == CommonErrors.General.ResourceNotFound.Code)
                    {
                        responseFailureMessage = failureMessage.Message;
                    }
                    else
                    {
                        responseFailureMessage = "Export was a failure. Error Details: " + string.Join(", ", result.FailureDetails.Errors.Select(error => error.Message));
                    }

                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, responseFailureMessage);
                }

                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Export was a failure.");
            }

            string zipFilePath = result.Data.ReportLocationUrl;
            string outputFilename = Path.GetFileName(zipFilePath);

            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
            // The stream is passed to the response and is disposed with it after sending.
            // ClinicalExportDeleteFile runs around the action.
            response.Content = new StreamContent(new FileStream(zipFilePath, FileMode.Open, FileAccess.Read));
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            // FileNameStar sends the filename in RFC 5987 encoding, so non-ASCII names survive the
            // download.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileNameStar = outputFilename };

            return response;
        }
    }
}
