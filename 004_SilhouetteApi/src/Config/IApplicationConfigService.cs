using System;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.AssessmentType;
using Silhouette.Shared;

namespace Silhouette.Api.Config
{
    /// <summary>
    ///     Responsible for providing access to application config information
    /// </summary>
    public interface IApplicationConfigService
    {
        /// <summary>Gets the details of the user.</summary>
        /// <param name="staffUserId">The staff user identifier.</param>
        /// <returns>The details of a user.</returns>
        UserDto GetUserDetails(Guid staffUserId);

        /// <summary>Gets the user rights for the selected user.</summary>
        /// <param name="staffUserId">The staff user identifier.</param>
        /// <param name="userType">Type of the user.</param>
        /// <param name="ordersEnabled">Whether the central database is setup for orders.</param>
        /// <returns>The list of user rights for the user.</returns>
        StaffUserRightsDto GetUserRights(Guid staffUserId, UserType userType, bool ordersEnabled);

        /// <summary>
        /// Text used to label the patient identifier.
        /// </summary>
        string GetPatientIdentifierLabel();

        /// <summary>
        /// Assessment types made available to the given client id.
        /// </summary>
        AssessmentTypeDto[] GetAssessmentTypes(string clientId);
    }
}
