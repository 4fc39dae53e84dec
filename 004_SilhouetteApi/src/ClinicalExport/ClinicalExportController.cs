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
            // The export belongs to the signed-in staff user, whose id comes from the claims.
            var staffUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            if (staffUserId == null)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }

            IOperationResult<ClinicalExportFileResponse> result = await clinicalExportService.GetExportedData(staffUserId.Value, id);
            // A failed operation or missing data returns 400. An unknown export answers with its
            // own message; any other failure joins every error message into one response.
            if (!result.Success || result.Result == null)
            {
                if (!result.Success)
                {
                    string responseFailureMessage;

                    if (result.Status == OperationStatus.RecordNotFound)
                    {
                        responseFailureMessage = result.Message ?? result.Errors.FirstOrDefault()?.Message;
                    }
                    else
                    {
                        responseFailureMessage = "Export was a failure. Error Details: " + string.Join(", ", new[] { result.Message }.Concat(result.Errors.Select(error => error.Message)).Where(message => !string.IsNullOrEmpty(message)));
                    }

                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, responseFailureMessage);
                }

                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Export was a failure.");
            }

            string outputFilename = result.Result.FileName;

            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
            // The stream is passed to the response and is disposed with it after sending.
            // ClinicalExportDeleteFile runs around the action.
            response.Content = new StreamContent(result.Result.FileStream);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            // FileNameStar sends the filename in RFC 5987 encoding, so non-ASCII names survive the
            // download.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileNameStar = outputFilename };

            return response;
        }
    }
}
