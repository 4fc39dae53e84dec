/*
 * Declares data access for rows pairing a role with an assignable role; rows can be fetched by the
 * owning role, by the assignable role, or by staff user.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IRoleAssignableRoles_dataAccess : IDataAccessBase<RoleAssignableRoles_rowdata>
    {
        IReadOnlyList<RoleAssignableRoles_rowdata> GetByRole(Guid roleId);

        IReadOnlyList<RoleAssignableRoles_rowdata> GetByAssignableRole(Guid roleId);

        IReadOnlyList<RoleAssignableRoles_rowdata> GetByStaffUser(Guid staffUserId);
    }
}
