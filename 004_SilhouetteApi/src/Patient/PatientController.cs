/*
 * Exposes versioned patient endpoints for reading, deleting and merging patients and for
 * generating access codes, with each action handing the work to injected services. Attributes on
 * each action check rights, resource access or licensing before the body runs, and Get is also
 * recorded in the patient view log. Get uses the notes lookup as its existence check, then
 * combines optional wounds and images, the access code and a home-user flag into an anonymous
 * object. The write actions turn the service result into an HTTP response through
 * GenerateActionResult.
 */
using Microsoft.Web.Http;
using Silhouette.Api.Admin.User;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Authorization;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Security;
using Silhouette.Api.Security.Authorization;
using Silhouette.Api.Wound.Dto;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace Silhouette.Api.Patient
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/patient")]
    public class PatientController : GaltetecApiController
    {
        private readonly IPatientService patientService;
        private readonly IPatientNotesQueryService patientNotesQueryService;
        private readonly IHomeUserService homeUserService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public PatientController(
            IPatientService patientService,
            IPatientNotesQueryService patientNotesQueryService,
            IHomeUserService homeUserService,
            IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.patientService = patientService ?? throw new ArgumentNullException(nameof(patientService));
            this.patientNotesQueryService = patientNotesQueryService ?? throw new ArgumentNullException(nameof(patientNotesQueryService));
            this.homeUserService = homeUserService ?? throw new ArgumentNullException(nameof(homeUserService));
            this.claimsPrincipalProvider = claimsPrincipalProvider;
        }

        [HttpGet]
        [Route("{id}")]
        [AuthorizeSilhouetteResource(ResourceType.Patient)]
        [RecordPatientAccessInViewLog]
        public IHttpActionResult Get(Guid id, bool loadWounds = false, bool loadImages = false)
        {
            // A null notes result returns 404 before any other service is called, so wounds,
            // images and access codes are never fetched for a missing patient.
            var notes = patientNotesQueryService.GetAllNotes(id);
            if (notes == null)
            {
                return this.NotFound();
            }

            // Both flags default to false, so wounds and images are null in the response unless
            // the query string asks for them, for example with loadWounds=true.
            WoundDto[] wounds = loadWounds ? patientService.GetAllWounds(id) : null;
            ImageDto[] images = loadImages ? patientService.GetAllRawImages(id) : null;
            var fba = patientService.GetAccessCode(id);
            // Reading .Result blocks this synchronous action until the home-user task completes.
            var homeUser = homeUserService.GetHomeUsersByPatient(id).Result;

            // A null or empty home-user collection both give false.
            var hasHomeUser = homeUser != null && homeUser.Any();
            return this.Ok(new { id, wounds, images, notes, fba, hasHomeUser });
        }

        [HttpDelete]
        [Route("{id}")]
        [AuthorizeSilhouetteRights(PatientRights.Delete)]
        [AuthorizeSilhouetteResource(ResourceType.Patient)]
        public async Task<IHttpActionResult> Delete(Guid id, [FromBody] DeletePatientRequest request)
        {
            // A missing body is allowed; the reason then reaches the service as null.
            var result = await patientService.DeletePatient(id, request?.Reason);

            return GenerateActionResult(result);
        }

        [HttpPost]
        [Route("merge")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManagePatientMerge)]
        public async Task<IHttpActionResult> MergePatients([FromBody] MergePatientRequest request)
        {
            var result = await patientService.MergePatients(request);
            return GenerateActionResult(result, null);
        }

        [HttpPost]
        [Route("{id}/generate-access-code")]
        [AuthorizeLicensedResource(LicensedFeature.HomeModule)]
        [AuthorizeSilhouetteRights(UserRights.TokenServiceCreateTokenSelf)]
        [AuthorizeSilhouetteResource(ResourceType.Patient)]
        public IHttpActionResult GenerateAccessCode(Guid id)
        {
            // Unlike Delete and MergePatients, this call is synchronous and is not awaited.
            var result = patientService.GenerateAccessCode(id);
            return GenerateActionResult(result);
        }
    }
}
