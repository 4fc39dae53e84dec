using System;
using System.Collections.Generic;

using Silhouette.DataAccess.Domain;
using Silhouette.Shared;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for roles, their rights, and their assessment type, assignable role and
    /// dashboard links.
    /// </summary>
    public interface IRoleRepository
    {
        /// <summary>
        /// With the defaults, one call returns at most the first 5000 roles; callers needing more
        /// must page with offset.
        /// </summary>
        List<Role> Get(int offset = 0, int fetch = 5000);

        /// <summary>
        /// Gets a role.
        /// </summary>
        /// <param name="id">the role identity</param>
        Role Get(Guid id);

        /// <summary>
        /// Gets a role.
        /// </summary>
        /// <param name="name">the role name</param>
        Role Get(string name);

        /// <summary>
        /// Creates a new role
        /// </summary>
        /// <param name="productRights">the role's product rights</param>
        /// <param name="patientRights">the role's patient rights</param>
        /// <param name="userRights">the role's user rights</param>
        /// <param name="organizationRights">the role's organization rights</param>
        /// <param name="unitRights">the role's unit rights</param>
        /// <param name="woundRights">the role's wound rights</param>
        /// <param name="assessmentRights">the role's assessment rights</param>
        /// <param name="imagingRights">the role's imaging rights</param>
        /// <param name="orderRights">the role's order rights</param>
        /// <param name="assessmentTypeIds">the assessment types the role can perform.</param>
        /// <param name="assignableRoleIds">the roles that users end users with this role can assign to others.</param>
        /// <param name="dashboardIds">The dashboards that a user with this role can use.</param>
        /// <param name="type">The type of role.</param> 
        Role Create(string name, string description, ProductRights productRights, PatientRights patientRights,
            UserRights userRights, OrganizationRights organizationRights, UnitRights unitRights, WoundRights woundRights,
            AssessmentRights assessmentRights, OrderRights orderRights, ImagingRights imagingRights, List<Guid> assessmentTypeIds,
            IReadOnlyList<Guid> assignableRoleIds, IReadOnlyList<Guid> dashboardIds, UserType type);

        /// <summary>
        /// Deletes the role with the given id.
        /// </summary>
        void Delete(Guid id);

        /// <summary>
        /// Updates a role.
        /// </summary>
        /// <param name="id">the role to update</param>
        /// <param name="productRights">the role's product rights</param>
        /// <param name="patientRights">the role's patient rights</param>
        /// <param name="userRights">the role's user rights</param>
        /// <param name="organizationRights">the role's organization rights</param>
        /// <param name="unitRights">the role's unit rights</param>
        /// <param name="woundRights">the role's wound rights</param>
        /// <param name="assessmentRights">the role's assessment rights</param>
        /// <param name="imagingRights">the role's imaging rights</param>
        /// <param name="orderRights">the role's order rights</param>
        /// <param name="assessmentTypeIds">the assessment types the role can perform.</param>
        /// <param name="assignableRoleIds">the roles that users end users with this role can assign to others.</param>
        /// <param name="dashboardIds">The dashboards that a user with this role can use.</param>
        Role Update(Guid id, string name, string description, ProductRights productRights, PatientRights patientRights,
            UserRights userRights, OrganizationRights organizationRights, UnitRights unitRights, WoundRights woundRights,
            AssessmentRights assessmentRights, OrderRights orderRights, ImagingRights imagingRights, List<Guid> assessmentTypeIds,
            IReadOnlyList<Guid> assignableRoleIds, IReadOnlyList<Guid> dashboardIds);

        /// <summary>
        /// Returns every assessment type the role allows.
        /// </summary>
        /// <param name="roleId">the role identity</param>
        List<RoleAssessmentType> GetRoleAssessmentTypes(Guid roleId);

        /// <summary>
        /// Returns every role that allows the given assessment type to be performed.
        /// </summary>
        /// <param name="assessmentTypeId">the assessment type identity</param>
        IList<RoleAssessmentType> GetRoleAssessmentTypesByAssessmentType(Guid assessmentTypeId);

        /// <summary>
        /// Adds a staff user to a role.
        /// </summary>
        /// <param name="roleId">the role id</param>
        /// <param name="staffUserId">the staff user id</param>
        StaffUserRole AddStaffUserToRole(Guid roleId, Guid staffUserId);

        /// <summary>
        /// Removes a user from a role
        /// </summary>
        /// <param name="roleId">the role id</param>
        /// <param name="staffUserId">the staff user id</param>
        void RemoveUserFromRole(Guid roleId, Guid staffUserId);

        /// <summary>
        /// Gets the clinical roles for a given user
        /// </summary>
        /// <param name="staffUserId">Id of the staff user.</param>
        IList<Role> GetByUser(Guid staffUserId);

        /// <summary>
        /// Gets the roles that this role can assign to other users and patients
        /// </summary>
        IReadOnlyList<RoleAssignableRoles> GetRoleAssignableRoles(Guid roleId);

        /// <summary>
        /// Gets the dashboards that users with this role can use
        /// </summary>
        /// <param name="roleId">the role</param>
        IReadOnlyList<RoleDashboard> GetRoleDashboards(Guid roleId);

        /// <summary>
        /// Gets the clinical roles that the given user can assign to other patients and users.
        /// </summary>
        IReadOnlyList<Role> GetAssignableClinicalRolesByUser(Guid staffUserId);

        /// <summary>
        /// Gets the roles an end user should be assigned when created as if they were an unprivilleged 
        /// downloader. 
        /// </summary>
        IReadOnlyList<Role> GetHomeUserRoles();
    }
}
