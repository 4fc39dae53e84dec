/*
 * Exposes access-group administration over HTTP under the versioned accessgroup route: listing,
 * listing what the caller may see, fetching one group, CSV export, create, update and delete. Each
 * action checks rights through its attribute and delegates to the injected access-group service.
 * It then turns the returned operation result into an HTTP response through the base controller's
 * GenerateActionResult. Create and update check the body before calling the service, so a request
 * that fails those checks never reaches it. Export instead has the service write into an in-memory
 * stream, which is returned as a file attachment.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/accessgroup")]
    public class AccessGroupController : GaltetecApiController
    {
        /// <summary>
        /// Holds the injected service that does every access-group read and write and the CSV
        /// export; the controller keeps no other state.
        /// </summary>
        private readonly IAccessGroupService accessGroupService;

        /// <summary>
        /// Fails at construction when the service is missing, so a bad registration surfaces before
        /// any request runs.
        /// </summary>
        public AccessGroupController(IAccessGroupService accessGroupService) => this.accessGroupService = accessGroupService ?? throw new ArgumentNullException(nameof(accessGroupService));

        /// <summary>
        /// Get all access groups
        /// </summary>
        [AuthorizeSilhouetteRights(RequireRights.Any, UserRights.ManageStaffUsesrAccessGroupsAndRoles, OrganizationRights.Admin)]
        [ResponseType(typeof(PaginatedDatasetResponse<AccessGroupDto>))]
        [Route("")]
        [HttpGet]
        public IHttpActionResult Get() => GenerateActionResult(accessGroupService.Get());

        /// <summary>
        /// Get only access groups visible to the current user
        /// </summary>
        [AuthorizeSilhouetteRights(UserRights.ManageStaffUsersOnly)]
        [ResponseType(typeof(AccessGroupDto[]))]
        [Route("visible-to-current-user")]
        [HttpGet]
        public IHttpActionResult GetVisibleToCurrentUser() => GenerateActionResult(accessGroupService.GetVisibleToCurrentUser());

        /// <summary>
        /// Get an access group by ID
        /// </summary>
        [AuthorizeSilhouetteRights(RequireRights.Any, UserRights.ManageStaffUsesrAccessGroupsAndRoles, UserRights.ManageStaffUsersOnly)]
        [ResponseType(typeof(AccessGroupDto))]
        [Route("{id}")]
        [HttpGet]
        public IHttpActionResult Get(Guid id)
        {
            var result = accessGroupService.Get(id);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Get an CSV export
        /// </summary>
        [AuthorizeSilhouetteRights(UserRights.ManageStaffUsesrAccessGroupsAndRoles)]
        [Route("export")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetCsv()
        {
            // The service fills this stream, and it is handed on to the attachment response, so it
            // is not disposed here.
            var stream = new MemoryStream();
            await accessGroupService.GetCsv(stream);

            return GetResponseWithAttachment(stream, "ClinicalAccessGroups.csv");
        }

        /// <summary>
        /// Save an access group
        /// </summary>
        [AuthorizeSilhouetteRights(UserRights.ManageStaffUsesrAccessGroupsAndRoles)]
        [ResponseType(typeof(AccessGroupDto))]
        [Route("")]
        [HttpPost]
        public IHttpActionResult Post(AccessGroupDto accessGroupDto)
        {
            // A missing or unreadable body binds to null, so it is rejected as a bad request
            // before the service is called.
            if (accessGroupDto == null)
                return GenerateActionResult(OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(RoleDto), "A Clinical Access must be provided.")));

            // A set Id means the caller wants an update, so creation refuses it and points to Put;
            // for example, posting a body that carries a Guid returns BadRequest and nothing is
            // created.
            if (accessGroupDto.Id != null)
                return GenerateActionResult(OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(RoleDto), "Please do not provide an Id when saving a new Clinical Access. Use Put to update.")));

            var result = accessGroupService.Create(accessGroupDto);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Update an access group
        /// </summary>
        [AuthorizeSilhouetteRights(UserRights.ManageStaffUsesrAccessGroupsAndRoles)]
        [ResponseType(typeof(AccessGroupDto))]
        [Route("{id}")]
        [HttpPut]
        public IHttpActionResult Put(Guid id, AccessGroupDto accessGroupDto)
        {
            if (accessGroupDto == null)
                return GenerateActionResult(OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(RoleDto), "A Clinical Access must be provided.")));

            // Update needs the Id inside the body, because the service receives only the DTO and
            // uses it to find the group to change.
            if (accessGroupDto.Id == null)
                return GenerateActionResult(OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(RoleDto), "An Id must be provided to update a Clinical Access.")));

            var result = accessGroupService.Update(accessGroupDto);
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Delete an access group
        /// </summary>
        [AuthorizeSilhouetteRights(UserRights.ManageStaffUsesrAccessGroupsAndRoles)]
        [Route("{id}")]
        [HttpDelete]
        public IHttpActionResult Delete(Guid id)
        {
            // The service's operation result decides the response status, for example when the Id
            // is unknown.
            var result = accessGroupService.Delete(id);
            return GenerateActionResult(result);
        }
    }
}
