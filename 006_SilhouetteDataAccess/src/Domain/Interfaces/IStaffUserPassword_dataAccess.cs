/*
 * Declares data access for staff user password rows, adding to the base operations a single-row
 * lookup by staff user id.
 */
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IStaffUserPassword_dataAccess : IDataAccessBase<StaffUserPassword_rowdata>
    {
        StaffUserPassword_rowdata GetByStaffUserId(Guid id);
    }
}
