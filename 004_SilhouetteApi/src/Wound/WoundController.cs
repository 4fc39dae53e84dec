/*
 * HTTP endpoints for a patient's wounds that list, create, update and delete wounds and move a
 * wound's baseline date. Each action hands its input to the injected wound service and turns the
 * returned operation result into an HTTP response through GenerateActionResult. Access is checked
 * before the action runs, by rights attributes and by resource attributes that read the patient or
 * wound id from the named request parameter. Put also checks wound access in its own body, because
 * there the id arrives inside the request body.
 */
namespace Silhouette.Api.Wound
{
    using System;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Microsoft.Web.Http;
    using Silhouette.Api.Authorization;
    using Silhouette.Api.Security.Authorization;
    using Silhouette.Api.Wound.Dto;
    using Silhouette.Common.OperationHandling;
    using Silhouette.DataAccess.Domain;
    using Silhouette.Shared.Security;

    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/wound")]
    public class WoundController : GaltetecApiController
    {
        private readonly IWoundService woundService;
        private readonly IWoundStateService woundStateService;
        private readonly IAuthorizationService authorizationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException when the
        /// controller is constructed.
        /// </summary>
        public WoundController(IWoundService woundService, IWoundStateService woundStateService, IAuthorizationService authorizationService, IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.woundService = woundService ?? throw new ArgumentNullException(nameof(woundService));
            this.woundStateService = woundStateService ?? throw new ArgumentNullException(nameof(woundStateService));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }

        /// <summary>
        /// The patient resource check reads the patientId query value, so a caller only gets wound
        /// lists for patients it can access.
        /// </summary>
        [AuthorizeSilhouetteResource(ResourceType.Patient, ResourceIdentifierParameter = "patientId")]
        [HttpGet]
        [Route("")]
        public IHttpActionResult Get([FromUri]Guid patientId)
        {
            var result = woundService.GetWoundsForPatient(patientId);

            return GenerateActionResult(result);
        }

        [AuthorizeSilhouetteRights(WoundRights.Insert)]
        [HttpPost]
        [Route("")]
        public IHttpActionResult Post(WoundCreateDto woundData)
        {
            var result = woundService.Create(woundData);

            return GenerateActionResult(result);
        }

        [AuthorizeSilhouetteRights(WoundRights.Update)]
        [HttpPut]
        [Route("")]
        public IHttpActionResult Put(WoundCreateDto woundData)
        {
            // The wound id is in the body rather than the route, so the resource attribute cannot
            // see it and access is checked here. A null Id skips this check and goes straight to
            // the service.
            if (woundData.Id != null)
            {
                if (!authorizationService.HasAccessToResource(ResourceType.Wound, (Guid)woundData.Id))
                {
                    // The Forbidden error is wrapped as OperationResult<WoundDto> so it goes
                    // through the same response path as a successful update.
                    return GenerateActionResult(OperationResult<WoundDto>.Error(OperationStatus.Forbidden, Resources.HttpForbiddenErrorMessage));
                }
            }

            var result = woundService.Update(woundData);

            return GenerateActionResult(result);
        }

        [AuthorizeSilhouetteRights(WoundRights.Delete)]
        [AuthorizeSilhouetteResource(ResourceType.Wound)]
        [HttpDelete]
        [Route("{id}")]
        public async Task<IHttpActionResult> Delete(Guid id, [FromBody] DeleteWoundRequest request)
        {
            // The body is optional, so a missing request sends a null reason to the service.
            var result = await woundService.DeleteWound(id, request?.Reason);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// The resource check reads woundId, so the baseline can only be moved on a wound the
        /// caller can access, and only with the UpdateOther right.
        /// </summary>
        [HttpPost]
        [Route("setbaseline")]
        [AuthorizeSilhouetteResource(ResourceType.Wound, ResourceIdentifierParameter = "woundId")]
        [AuthorizeSilhouetteRights(WoundRights.UpdateOther)]
        public IHttpActionResult UpdateBaselineDate(Guid woundId, [FromBody] BaselineDateChangeDto baselineDateChange)
        {
            var result = woundService.UpdateBaselineDate(woundId, baselineDateChange);
            return GenerateActionResult(result);
        }
    }
}
