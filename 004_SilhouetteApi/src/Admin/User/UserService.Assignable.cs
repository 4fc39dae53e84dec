using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin.User
{
    /// <summary>
    /// Limits role and access group changes to what the signed-in user may hand out: ids the
    /// caller may not assign are never added, and those the user already holds are kept.
    /// </summary>
    public partial class UserService
    {
        private Guid[] FilterNewClinicalRoleIdsByAssignable(Guid[] newRoleIds, Guid[] currentRoleIds)
        {
            Guid? staffUserId = ClaimsPrincipal.Current.GetStaffUserId();
            var assignable = staffUserId.HasValue
                ? new HashSet<Guid>(this.roleRepository.GetAssignableClinicalRolesByUser(staffUserId.Value).Select(role => role.Id))
                : new HashSet<Guid>();

            return KeepAssignable(newRoleIds, currentRoleIds, assignable);
        }

        /// <summary>
        /// A user whose access groups reach all units may assign every access group; any other
        /// user only groups limited to units their own access groups reach.
        /// </summary>
        private Guid[] FilterAccessGroupIdsByAssignable(Guid[] newAccessGroupIds, Guid[] currentAccessGroupIds)
        {
            Guid? staffUserId = ClaimsPrincipal.Current.GetStaffUserId();
            if (!staffUserId.HasValue)
            {
                return KeepAssignable(newAccessGroupIds, currentAccessGroupIds, new HashSet<Guid>());
            }

            var userGroups = this.accessGroupRepository.GetByUser(staffUserId.Value);
            var allGroups = this.accessGroupRepository.Get() ?? new List<DataAccess.Domain.AccessGroup>();
            if (userGroups.Any(group => group.CanAccessAllUnits))
            {
                return KeepAssignable(newAccessGroupIds, currentAccessGroupIds, new HashSet<Guid>(allGroups.Select(group => group.Id)));
            }

            var userUnitIds = new HashSet<Guid>(userGroups.SelectMany(group => group.GetAccessGroupUnits()).Select(unit => unit.Row.unitFk));
            var assignable = new HashSet<Guid>(allGroups
                .Where(group => !group.CanAccessAllUnits && group.GetAccessGroupUnits().All(unit => userUnitIds.Contains(unit.Row.unitFk)))
                .Select(group => group.Id));

            return KeepAssignable(newAccessGroupIds, currentAccessGroupIds, assignable);
        }

        private static Guid[] KeepAssignable(Guid[] newIds, Guid[] currentIds, HashSet<Guid> assignable)
        {
            return newIds.Where(assignable.Contains)
                .Concat(currentIds.Where(id => !assignable.Contains(id)))
                .Distinct()
                .ToArray();
        }
    }
}
