using System;
using System.Linq;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin.Role
{
    /// <summary>
    /// Checks against the signed-in user.
    /// </summary>
    public partial class RoleValidator
    {
        /// <summary>
        /// Whether the signed-in staff user holds the role; a principal with no staff user id
        /// holds none.
        /// </summary>
        private bool IsUserInRole(Guid roleId)
        {
            Guid? staffUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            if (!staffUserId.HasValue)
            {
                return false;
            }

            return roleRepository.GetByUser(staffUserId.Value).Any(role => role.Id == roleId);
        }
    }
}
