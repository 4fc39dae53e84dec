/*
 * Serves the version 4.0 HTTP endpoints under the home-user prefix for listing, searching and
 * creating home users and for linking them to patients. Each action requires the
 * Patient_Relationship_ReadWrite right through its attribute. It passes route, query or body
 * values to the injected IHomeUserService and turns the returned operation result into an HTTP
 * response with GenerateActionResult from the base controller. The two set-patient-access actions
 * also authorize against the patient named by the patientId route value. They share one route and
 * differ only by POST or PUT. No state is kept between requests beyond the service reference.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Authorization;
using Silhouette.Api.Patient.Dtos;
using Silhouette.Api.Security.Authorization;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.User
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/home-user")]
    public class HomeUserController : GaltetecApiController
    {
        /// <summary>
        /// Does all the data work for these actions; it is set once in the constructor and is never
        /// null after it.
        /// </summary>
        private readonly IHomeUserService homeUserService;

        /// <summary>
        /// Throws ArgumentNullException at construction when no service is supplied, so the actions
        /// never need to check it.
        /// </summary>
        public HomeUserController(IHomeUserService homeUserService)
        {
            this.homeUserService = homeUserService ?? throw new ArgumentNullException(nameof(homeUserService));
        }

        [ResponseType(typeof(List<HomeUserDto>))]
        [AuthorizeSilhouetteRightsAttribute(UserRights.Patient_Relationship_ReadWrite)]
        [Route("by-patient/{patientId}")]
        [HttpGet]
        public IHttpActionResult GetHomeUsersByPatient(Guid patientId)
        {
            // The service returns the users linked to this patient, each carrying only this
            // patient's link and that link's access status.
            var result = this.homeUserService.GetHomeUsersByPatient(patientId);

            return this.GenerateActionResult(result);
        }

        [ResponseType(typeof(PaginatedDatasetResponse<HomeUserDto>))]
        [AuthorizeSilhouetteRights(UserRights.Patient_Relationship_ReadWrite)]
        [Route("by-patient/{id}/available")]
        [HttpGet]
        public IHttpActionResult GetAvailableHomeUsersForPatient(Guid id, [FromUri] UserSearchParameters searchParameters)
        {
            // A null binding is replaced by default parameters, so the property reads below cannot
            // throw.
            searchParameters = searchParameters ?? new UserSearchParameters();

            // The name is trimmed, and a null name becomes an empty string. The route id goes in
            // as the destination patient. destinationPatientId is a named argument in its own
            // positional slot, so the positional arguments after it still depend on the service's
            // parameter order.
            var result = this.homeUserService.SearchHomeUsers(
                searchParameters.Name?.Trim() ?? string.Empty,
                searchParameters.GroupId,
                destinationPatientId: id,
                searchParameters.Page,
                searchParameters.PageSize);

            return this.GenerateActionResult(result);
        }

        [ResponseType(typeof(AssociatedPatientsToHomeUserDto))]
        [AuthorizeSilhouetteRights(UserRights.Patient_Relationship_ReadWrite)]
        [Route("{id}/patients")]
        [HttpGet]
        public IHttpActionResult GetPatients(Guid id)
        {
            var result = this.homeUserService.GetAssociatedPatients(id);

            return this.GenerateActionResult(result);
        }
        
        [ResponseType(typeof(HomeUserDto))]
        [AuthorizeSilhouetteRights(UserRights.Patient_Relationship_ReadWrite)]
        [Route("")]
        [HttpPost]
        public async System.Threading.Tasks.Task<IHttpActionResult> PostHomeUser(HomeUserDto user)
        {
            // A missing body binds to null and is rejected with InvalidOperation before the
            // service is called.
            if (user == null)
            {
                var noUserResult =
                    Common.OperationHandling.OperationResult.Error(
                        Common.OperationHandling.OperationStatus.InvalidOperation,
                        new Common.OperationHandling.OperationError("User", "A Home User must be provided."));

                return this.GenerateActionResult(noUserResult);
            }

            // The repository assigns the id on creation, so a client-supplied id is rejected
            // rather than ignored.
            if (user.Id != null)
            {
                var hasUserIdResult =
                    Common.OperationHandling.OperationResult.Error(
                        Common.OperationHandling.OperationStatus.InvalidOperation,
                        new Common.OperationHandling.OperationError(nameof(user.Id), "The Home User Id should be null."));

                return this.GenerateActionResult(hasUserIdResult);
            }

            // The service validates the DTO, creates the user with its roles and patient links,
            // and then sets the password. On success, its result carries the user as read back
            // from storage.
            var result = await this.homeUserService.CreateHomeUserAsync(user);

            return this.GenerateActionResult(result);
        }

        /// <summary>
        ///     Grants a home user access to a patient
        /// </summary>
        /// <param name="id">The id of the user to set the access to</param>
        /// <param name="patientId">The id of the patient to grant the access for</param>
        /// <returns></returns>
        [ResponseType(typeof(void))]
        [AuthorizeSilhouetteRights(UserRights.Patient_Relationship_ReadWrite)]
        [AuthorizeSilhouetteResource(ResourceType.Patient, ResourceIdentifierParameter = "patientId")]
        [Route("{id}/set-patient-access/{patientId}")]
        [HttpPost]
        public IHttpActionResult GrantPatientAccessToHomeUser(Guid id, Guid patientId)
        {
            // Fails when the user is not a home user, when the patient is missing, merged or
            // deleted, or when a link already exists. Otherwise it adds an Active link.
            var result = this.homeUserService.AssociateHomeUserToPatient(id, patientId);

            return this.GenerateActionResult(result);
        }

        /// <summary>
        /// Update a home user access to a patient (Grant, Deny, Restore)
        /// </summary>
        /// <param name="patientId">The id of the patient to set the access to</param>
        /// <param name="id">The id of the user to update the access for</param>
        /// <param name="updateParameters">The update parameters</param>
        /// <returns></returns>
        [ResponseType(typeof(void))]
        [AuthorizeSilhouetteRights(UserRights.Patient_Relationship_ReadWrite)]
        [AuthorizeSilhouetteResource(ResourceType.Patient, ResourceIdentifierParameter = "patientId")]
        [Route("{id}/set-patient-access/{patientId}")]
        [HttpPut]
        public IHttpActionResult UpdatePatientAssociation(Guid patientId, Guid id, [FromUri]HomeUserPatientAssociationUpdateParameters updateParameters)
        {
            // The arguments are reordered here because the service takes the user id first and the
            // patient id second. NewStatus comes from the query string, and the service decides
            // which transitions are allowed.
            var result = this.homeUserService.UpdatePatientAssociation(id, patientId, updateParameters.NewStatus);
            
            return this.GenerateActionResult(result);
        }
    }

    /// <summary>
    /// Query-string binding target for the PUT access update; it holds only the requested access
    /// status.
    /// </summary>
    public class HomeUserPatientAssociationUpdateParameters
    {
        public StaffUserPatientAccessStatus NewStatus { get; set; }
    }
}
