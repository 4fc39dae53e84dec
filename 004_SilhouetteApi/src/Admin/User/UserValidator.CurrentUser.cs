using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin.User
{
    /// <summary>
    /// Checks that depend on the signed-in user: which roles and access groups they may hand out,
    /// and what they may change on their own account.
    /// </summary>
    public partial class UserValidator
    {
        private bool IsCurrentUser(Guid staffUserId)
        {
            return claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId() == staffUserId;
        }

        /// <summary>
        /// Every role must be one that a role of the signed-in user may assign.
        /// </summary>
        private List<OperationError> CheckClinicalUserRolesAreAssignable(IEnumerable<Guid> roleIds)
        {
            Guid? staffUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            var assignableRoleIds = staffUserId.HasValue
                ? new HashSet<Guid>(roleRepository.GetByUser(staffUserId.Value).SelectMany(GetAssignableRoleIds))
                : new HashSet<Guid>();

            var result = new List<OperationError>();
            if (roleIds.Any(roleId => !assignableRoleIds.Contains(roleId)))
            {
                result.Add(new OperationError(nameof(UserDto.RoleIds), "You are not permitted to assign one or more of the roles."));
            }

            return result;
        }

        /// <summary>
        /// A user whose access groups reach all units may assign every access group; any other
        /// user only groups limited to units their own access groups reach.
        /// </summary>
        private List<OperationError> CheckAllAccessGroupsAreAssignable(IEnumerable<Guid> accessGroupIds)
        {
            var result = new List<OperationError>();
            Guid? staffUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            if (!staffUserId.HasValue)
            {
                result.Add(new OperationError(nameof(UserDto.AccessGroups), "You are not permitted to assign access groups."));
                return result;
            }

            var userGroups = accessGroupRepository.GetByUser(staffUserId.Value);
            if (userGroups.Any(group => group.CanAccessAllUnits))
            {
                return result;
            }

            var userUnitIds = new HashSet<Guid>(userGroups.SelectMany(group => group.GetAccessGroupUnits()).Select(unit => unit.Row.unitFk));
            foreach (var accessGroupId in accessGroupIds)
            {
                var accessGroup = accessGroupRepository.Get(accessGroupId);
                if (accessGroup != null && (accessGroup.CanAccessAllUnits || !accessGroup.GetAccessGroupUnits().All(unit => userUnitIds.Contains(unit.Row.unitFk))))
                {
                    result.Add(new OperationError(nameof(UserDto.AccessGroups), "You are not permitted to assign one or more of the access groups."));
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Users may not change their own roles or access groups.
        /// </summary>
        private IReadOnlyList<OperationError> CheckEditingOwnClinicalUserAccount(UserDto user)
        {
            var result = new List<OperationError>();
            if (!user.Id.HasValue || !IsCurrentUser(user.Id.Value))
            {
                return result;
            }

            var currentRoleIds = new HashSet<Guid>(roleRepository.GetByUser(user.Id.Value).Select(role => role.Id));
            if (!currentRoleIds.SetEquals(user.RoleIds ?? Array.Empty<Guid>()))
            {
                result.Add(new OperationError(nameof(UserDto.RoleIds), "You cannot change the roles of your own account."));
            }

            var currentAccessGroupIds = new HashSet<Guid>(accessGroupRepository.GetByUser(user.Id.Value).Select(group => group.Id));
            if (!currentAccessGroupIds.SetEquals(user.AccessGroups ?? Array.Empty<Guid>()))
            {
                result.Add(new OperationError(nameof(UserDto.AccessGroups), "You cannot change the access groups of your own account."));
            }

            return result;
        }
    }
}
