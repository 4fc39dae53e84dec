using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for Role
  /// </summary>
  internal partial class Role_server_dataAccess : Role_dataAccess
  {
    /// <summary>
    /// The Role_server_dataAccess constructor.
    /// </summary>
    /// <param name="dataAccess">The data access layer through which DB operations can be performed on the Role entity.</param>
    public Role_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
    {
    }
  }
}
