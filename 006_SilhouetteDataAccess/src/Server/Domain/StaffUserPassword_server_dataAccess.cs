using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for StaffUserPassword
  /// Implements IStaffUserPassword_dataAccess
  /// </summary>
  internal partial class StaffUserPassword_server_dataAccess : StaffUserPassword_dataAccess, IStaffUserPassword_dataAccess
  {
    /// <summary>
    /// The StaffUserPassword_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the StaffUserPassword entity.</param>
    public StaffUserPassword_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }
  }
}
