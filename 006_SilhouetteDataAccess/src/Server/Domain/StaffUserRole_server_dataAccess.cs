using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Shared;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for StaffUserRole
  /// </summary>
  internal partial class StaffUserRole_server_dataAccess : StaffUserRole_dataAccess
  {
    /// <summary>
    /// The StaffUserRole_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the StaffUserRole entity.</param>
    public StaffUserRole_server_dataAccess(IDataAccess connection, IClock clock=null) : base(connection, clock)
    {
    }
  }
}
