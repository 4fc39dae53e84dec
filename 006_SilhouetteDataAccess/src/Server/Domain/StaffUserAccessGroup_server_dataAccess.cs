using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for StaffUserAccessGroup
  /// </summary>
  internal partial class StaffUserAccessGroup_server_dataAccess : StaffUserAccessGroup_dataAccess
  {
    /// <summary>
    /// The StaffUserAccessGroup_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the StaffUserAccessGroup entity.</param>
    public StaffUserAccessGroup_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }
  }
}
