using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for StaffUserPatient
  /// Implements IStaffUserPatient_dataAccess
  /// </summary>
  internal partial class StaffUserPatient_server_dataAccess : StaffUserPatient_dataAccess, IStaffUserPatient_dataAccess
  {
    /// <summary>
    /// The StaffUserPatient_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the StaffUserPatient entity.</param>
    public StaffUserPatient_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }
  }
}
