using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared;

namespace Silhouette.Api.Admin.Role
{
    /// <summary>
    /// Every route here sits under "v4.0/staffgroup". A request for another API version will not
    /// match this controller.
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/staffgroup")]
    public class RoleController : GaltetecApiController
    {
        public RoleController(IRoleService roleService)
        {
            // Fails at construction if dependency injection supplies no service, so the actions
            // never need to null-check roleService.
            this.roleService = roleService ?? throw new ArgumentNullException(nameof(roleService));
        }

        /// <summary>
        /// Get a Staff Group.
        /// </summary>
        [ResponseType(typeof(RoleDto))]
        [Route("{id}"), HttpGet]
        public IHttpActionResult Get(Guid id)
        {
            //call the service layer method
            var operationResult = roleService.Get(id);

            //generate the API response depending on operation result
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Get a the list of rights
        /// </summary>
        [Route("rights"), HttpGet]
        [ResponseType(typeof(RightsDto))]
        public IHttpActionResult GetRights()
        {
            //call the service layer method
            var operationResult = roleService.GetRights();

            //generate the API response depending on operation result
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Get a page of Staff Groups.
        /// </summary>
        [Route(""), HttpGet]
        public IHttpActionResult Get(int page = 0, int pageSize = Constants.DefaultPageSize)
        {
            //call the service layer method
            var operationResult = roleService.Get(page, pageSize);

            // Only a successful result goes through PagedOk, which adds the paging details from
            // page, pageSize and the returned count. Failures fall through to the standard error
            // mapping.
            if (operationResult.Success)
                return this.PagedOk(operationResult.Result, page, pageSize, operationResult.Result.Count);

            //generate the API response depending on operation result
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Writes the staff groups of one user type as CSV into an in-memory stream and returns
        /// them as a file download. Both export routes share this helper, so they produce the same
        /// format.
        /// </summary>
        private async Task<HttpResponseMessage> GetCsv(UserType userType)
        {
            // The stream is handed to the response as the attachment body, so it is not disposed
            // here.
            var stream = new MemoryStream();
            var operationResult = await this.roleService.GetCsv(stream, userType);

            // A failed export is mapped to the standard error response instead of a file.
            if (!operationResult.Success)
            {
                stream.Dispose();
                return await GenerateActionResult(operationResult).ExecuteAsync(CancellationToken.None);
            }

            // Any user type other than Clinical is named as the home export, so adding a new
            // UserType value would still produce "HomeUserRoles.csv".
            return GetResponseWithAttachment(stream, userType == UserType.Clinical ? "ClinicalUserRoles.csv" : "HomeUserRoles.csv");
        }

        /// <summary>
        /// Only the exports and the create, update and delete routes require ClinicalConfiguration.
        /// The read routes carry no rights attribute here.
        /// </summary>
        [AuthorizeSilhouetteRights(UserRights.ClinicalConfiguration)]
        [Route("exportClinical"), HttpGet]
        public async Task<HttpResponseMessage> GetClinicalRolesCsv()
        {
            return await GetCsv(UserType.Clinical);
        }

        [AuthorizeSilhouetteRights(UserRights.ClinicalConfiguration)]
        [Route("exportHome"), HttpGet]
        public async Task<HttpResponseMessage> GetHomeRolesCsv()
        {
            return await GetCsv(UserType.HomeUser);
        }

        /// <summary>
        /// Get the assignable Staff Groups.
        /// </summary>
        [Route("assignable"), HttpGet]
        public IHttpActionResult GetAssignableRoles()
        {
            //call the service layer method
            var operationResult = roleService.GetAssignableRoles();

            //generate the API response depending on operation result
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Create a Staff Group.
        /// </summary>
        [AuthorizeSilhouetteRights(UserRights.ClinicalConfiguration)]
        [ResponseType(typeof(RoleDto))]
        [Route(""), HttpPost]
        public IHttpActionResult Post(RoleDto roleDto)
        {
            // A missing or unreadable body binds to null. It is reported as a validation error on
            // "RoleDto" rather than reaching the service.
            if (roleDto == null)
            {
                var operationResult = OperationResult.Error(OperationStatus.ValidationError, new OperationError("RoleDto", "A Staff Group must be provided."));
                return GenerateActionResult(operationResult);
            }

            // A client-supplied Id is rejected so that Post only ever creates a group and cannot
            // overwrite an existing one. Updates must go through Put.
            if (roleDto.Id != null)
            {
                var operationResult = OperationResult.Error(OperationStatus.ValidationError, new OperationError("Id", "Please do not provide an Id when saving a new Staff Group. Use Put to update."));
                return GenerateActionResult(operationResult);
            }

            //call the service layer method
            var createResult = roleService.Create(roleDto);

            //generate the API response depending on operation result
            return GenerateActionResult(createResult);
        }

        /// <summary>
        /// Update a Staff Group.
        /// </summary>
        [AuthorizeSilhouetteRights(UserRights.ClinicalConfiguration)]
        [ResponseType(typeof(RoleDto))]
        [Route("{id}"), HttpPut]
        public IHttpActionResult Put(Guid id, RoleDto roleDto)
        {
            // Same null-body check as Post, so both write routes answer an empty body the same
            // way.
            if (roleDto == null)
            {
                var operationResult = OperationResult.Error(OperationStatus.ValidationError, new OperationError("RoleDto", "A Staff Group must be provided."));
                return GenerateActionResult(operationResult);
            }

            // The group to update is identified by the Id inside the body. The route id is not
            // passed to the service.
            if (roleDto.Id == null)
            {
                var operationResult = OperationResult.Error(OperationStatus.ValidationError, new OperationError("Id", "An Id must be provided to update a Staff Group."));
                return GenerateActionResult(operationResult);
            }

            //call the service layer method
            var updateResult = roleService.Update(roleDto);

            //generate the API response depending on operation result
            return GenerateActionResult(updateResult);
        }

        /// <summary>
        /// Delete a Staff Group
        /// </summary>
        /// <param name="id">The Id to delete.</param>
        [AuthorizeSilhouetteRights(UserRights.ClinicalConfiguration)]
        [Route("{id}"), HttpDelete]
        public IHttpActionResult Delete(Guid id)
        {
            // Whether a missing or in-use group is an error is decided by the service. This action
            // only maps the result.
            var operationResult = roleService.Delete(id);

            //generate the API response depending on operation result
            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Holds a reference to the Role Service
        /// </summary>
        private readonly IRoleService roleService;
    }
}
