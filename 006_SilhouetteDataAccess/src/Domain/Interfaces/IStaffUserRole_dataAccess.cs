/*
 * Declares data access for staff user role rows, with lookups of all rows for a user and a single
 * row for a role-and-user pair.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IStaffUserRole_dataAccess : IDataAccessBase<StaffUserRole_rowdata>
    {
        IList<StaffUserRole_rowdata> SelectByUserId(Guid userId);

        StaffUserRole_rowdata SelectByRoleAndUser(Guid roleId, Guid staffUserId);
    }
}
