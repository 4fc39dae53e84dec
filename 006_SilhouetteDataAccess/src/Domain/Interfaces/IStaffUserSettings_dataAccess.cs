/*
 * Declares data access for staff user settings, adding to the base operations a single-row lookup
 * by user id.
 */
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IStaffUserSettings_dataAccess : IDataAccessBase<StaffUserSettings_rowdata>
    {
        StaffUserSettings_rowdata SelectByUserId(Guid userId);
    }
}
