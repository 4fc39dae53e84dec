/*
 * Declares data access for role dashboard rows, adding to the base operations a lookup of all rows
 * for one role.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IRoleDashboard_dataAccess : IDataAccessBase<RoleDashboard_rowdata>
    {
        List<RoleDashboard_rowdata> SelectAllForRole(Guid roleId);
    }
}
