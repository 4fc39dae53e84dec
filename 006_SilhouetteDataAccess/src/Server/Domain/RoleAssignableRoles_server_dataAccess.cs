using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for RoleAssignableRoles
  /// Implements IRoleAssignableRoles_dataAccess
  /// </summary>
  internal partial class RoleAssignableRoles_server_dataAccess : RoleAssignableRoles_dataAccess, IRoleAssignableRoles_dataAccess
  {
    /// <summary>
    /// The RoleAssignableRoles_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the RoleAssignableRoles entity.</param>
    public RoleAssignableRoles_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
    {
    }
  }
}
