using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for RoleDashboard
  /// Implements IRoleDashboard_dataAccess
  /// </summary>
  internal partial class RoleDashboard_server_dataAccess : RoleDashboard_dataAccess, IRoleDashboard_dataAccess
  {
    /// <summary>
    /// The RoleDashboard_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the RoleDashboard entity.</param>
    public RoleDashboard_server_dataAccess(IDataAccess connection, IClock clock=null) : base(connection, clock)
    {
    }

    /// <summary>
    /// Selects all roleDashboard information for a role.
    /// </summary>
    /// <returns></returns>
    List<RoleDashboard_rowdata> IRoleDashboard_dataAccess.SelectAllForRole(Guid roleId)
    {
      // Soft-deleted rows are excluded at all three levels. A link row is dropped if its dashboard
      // or role is marked deleted, even when the link itself is not.
      string roleDashboardSql = @"SELECT roleDashboard.* FROM dbo.RoleDashboard roleDashboard
          INNER JOIN Dashboard dashboard on roleDashboard.dashboardFk = dashboard.id
          INNER JOIN Role role on roleDashboard.roleFk = role.id
          WHERE  role.id = @roleId AND dashboard.isDeleted = 0 AND roleDashboard.isDeleted = 0 AND role.isDeleted = 0";

      using (IDbCommand command = GetCommand(roleDashboardSql))
      {
        // The name here has no '@' prefix, unlike the other queries. The AddParameterWithValue
        // extension is relied on to match it to @roleId in the SQL.
        command.AddParameterWithValue("roleId", DbType.Guid, roleId);
        return doSelectQuery(command);
      }
    }
  }
}
