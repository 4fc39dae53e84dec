using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for StaffUserSettings
  /// Implements IStaffUserSettings_dataAccess
  /// </summary>
  internal partial class StaffUserSettings_server_dataAccess : StaffUserSettings_dataAccess, IStaffUserSettings_dataAccess
  {
    /// <summary>
    /// The StaffUserSettings_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the StaffUserSettings entity.</param>
    public StaffUserSettings_server_dataAccess(IDataAccess connection, IClock clock=null) : base(connection, clock)
    {
    }
  }
}
