/*
 * Exposes create, update, delete and search for wound states as versioned HTTP endpoints under
 * woundstate. Every action hands its work to the wound state service and turns the operation
 * result into a response through GenerateActionResult. Post, Put and Delete require wound rights
 * through attributes. Put and Delete also check access to the wound state named in the route. Post
 * checks access itself, because there the wound is named only in the body.
 */
using Silhouette.Api.Authorization;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Microsoft.Web.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Wound
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/woundstate")]
    public class WoundStateController : GaltetecApiController
    {
        private readonly IWoundStateService woundStateService;
        private readonly IAuthorizationService authorizationService;

        public WoundStateController(IWoundStateService woundStateService, IAuthorizationService authorizationService)
        {
            this.woundStateService = woundStateService ?? throw new ArgumentNullException(nameof(woundStateService));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
        }

        [AuthorizeSilhouetteRights(WoundRights.Create)]
        [HttpPost]
        [Route("")]
        public IHttpActionResult Post(WoundStateDto woundState)
        {
            var woundId = woundState.WoundId;
            if (woundId != null)
            {
                // A state with no wound id skips this check and goes straight to the service.
                if (!authorizationService.HasAccessToResource(ResourceType.Wound, woundId.Value))
                {
                    var errorResult = OperationResult<WoundStateDto>.Error(OperationStatus.NoUserPermission, Resources.HttpForbiddenErrorMessage);
                    return GenerateActionResult(errorResult);
                }
            }

            var creationResult = woundStateService.CreateWoundState(woundState);

			return GenerateActionResult(creationResult);
		}
        
        [AuthorizeSilhouetteRights(WoundRights.Create)]
        [AuthorizeSilhouetteResource(ResourceType.WoundState)]
        [HttpPut]
        [Route("{id}")]
        public IHttpActionResult Put(Guid id, [FromBody]WoundStateDto woundState)
        {
            // The route id and the body id must match. A mismatch returns 400 before the service
            // is called.
            if (woundState.Id != id)
            {
                return BadRequest("Invalid id provided");
            }

            var updateResult = woundStateService.UpdateWoundState(woundState);

            return GenerateActionResult(updateResult);
        }

        [AuthorizeSilhouetteRights(WoundRights.Delete)]
        [AuthorizeSilhouetteResource(ResourceType.WoundState)]
		[HttpDelete]
		[Route("{id}")]
		public async Task<IHttpActionResult> Delete(Guid id, [FromBody] DeleteWoundStateRequest request)
        {
            // The body is optional, so a missing request passes a null reason.
            var deleteResult = await woundStateService.DeleteWoundState(id, request?.Reason);

            return GenerateActionResult(deleteResult);
        }

		[HttpGet]
		[Route("")]
		[TimedRequestActionFilter]
        public IHttpActionResult Get([FromUri(Name = "")] WoundStateSearchRequest request)
		{
			IOperationResult<List<WoundStateDto>> woundsResult = woundStateService.GetWoundStates(request);

            return GenerateActionResult(woundsResult);
		}
    }

    /// <summary>
    /// All three filters are nullable. How the service combines or requires them is decided in
    /// GetWoundStates.
    /// </summary>
    public class WoundStateSearchRequest
    {
        public Guid? WoundId { get; set; }
        public Guid? WoundStateId { get; set; }
        public Guid? PatientId { get; set; }
    }
}
