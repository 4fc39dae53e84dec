/*
 * Exposes progress notes over a versioned HTTP route by handing each request to the injected
 * progress note service and turning its operation results into responses. The list, revision,
 * single-note and create actions pass results through GenerateActionResult from the base
 * controller. The download action instead maps the result status itself: an inline file on
 * success, 404 when not found, 500 otherwise. Resource or rights authorization attributes sit on
 * most actions.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Authorization;
using Silhouette.Api.ProgressNote.Dtos;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api.ProgressNote
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/progressnote")]
    public class ProgressNoteController : GaltetecApiController {
        private readonly IProgressNoteService progressNoteService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public ProgressNoteController(IProgressNoteService progressNoteService, IClaimsPrincipalProvider claimsPrincipalProvider) {
            this.progressNoteService = progressNoteService ?? throw new ArgumentNullException(nameof(progressNoteService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(ProgressNoteDto[]))]
        public IHttpActionResult Get([FromUri] Guid patientId, [FromUri] bool includeRevisions = false) {
            // Without the includeRevisions flag only the latest revision of each note is
            // requested; with it the service is asked for the revisions filter.
            var filter = includeRevisions ? ProgressNoteFilter.Revisions : ProgressNoteFilter.Latest;
            var output = this.progressNoteService.GetByPatient(patientId, filter);
            return GenerateActionResult(output);
        }

        [HttpGet]
        [Route("{id:guid}/revisions")]
        [ResponseType(typeof(ProgressNoteDto[]))]
        [AuthorizeSilhouetteResource(ResourceType.ProgressNote)]
        public IHttpActionResult GetRevisions([FromUri] Guid id, [FromUri] bool excludeCurrent = false) {
            // excludeCurrent is passed straight to the service, which decides what the current
            // revision means.
            var output = this.progressNoteService.GetByProgressNote(id, excludeCurrent);
            return this.GenerateActionResult(output);
        }

        [HttpPost]
        [Route("")]
        [AuthorizeSilhouetteRights(PatientRights.CanEditNotes)]
        [ResponseType(typeof(ProgressNoteDto))]
        public async Task<IHttpActionResult> Post([FromBody] ProgressNoteCreateDto progressNoteDto) {
            // The create call is awaited, and its operation result is converted the same way as
            // the reads.
            var output = await this.progressNoteService.Create(progressNoteDto);
            return GenerateActionResult(output);
        }


        [HttpGet]
        [Route("{id}")]
        [ResponseType(typeof(ProgressNoteDto))]
        [AuthorizeSilhouetteResource(ResourceType.ProgressNote)]
        public IHttpActionResult Get(Guid id) {
            var output = this.progressNoteService.GetLatest(id);
            return GenerateActionResult(output);
        }  

        [HttpGet]
        [Route("{id}/download")]
        [AuthorizeSilhouetteResource(ResourceType.ProgressNote)]
        public HttpResponseMessage GetProgressNote(Guid id, [FromUri] int revision) {
            // An empty Guid is rejected with 400 before the service is called.
            if (id == Guid.Empty) {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An progress note id must be provided");
            }

            // The service returns the operation result together with the filename, and the
            // filename is used only to build the inline file on success.
            var (result, filename) = this.progressNoteService.GetProgressNoteReport(id, revision);
            switch (result.Status) {
                case OperationStatus.Success:
                    return GetResponseWithInlineFile(result.Result, filename);

                case OperationStatus.NotFound:
                    return Request.CreateErrorResponse(HttpStatusCode.NotFound, result.Message);

                // Any status other than Success or NotFound becomes a 500 that carries the
                // service's message.
                default:
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, result.Message);
            }
        }
    }
}
