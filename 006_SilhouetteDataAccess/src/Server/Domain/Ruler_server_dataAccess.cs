using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for Ruler
  /// Implements IRuler_dataAccess
  /// </summary>
  internal partial class Ruler_server_dataAccess : Ruler_dataAccess, IRuler_dataAccess
  {
    /// <summary>
    /// The Ruler_server_dataAccess constructor.
    /// </summary>
    /// <param name="dataAccess">The data access layer through which DB operations can be performed on the Ruler entity.</param>
    public Ruler_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
    {
    }
  }
}
