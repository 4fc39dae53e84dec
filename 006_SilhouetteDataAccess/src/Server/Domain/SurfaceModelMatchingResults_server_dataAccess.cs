using System;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for SurfaceModelMatchingResults
  /// Implements ISurfaceModelMatchingResults_dataAccess
  /// </summary>
  internal partial class SurfaceModelMatchingResults_server_dataAccess : SurfaceModelMatchingResults_dataAccess, ISurfaceModelMatchingResults_dataAccess
  {
    /// <summary>
    /// The SurfaceModelMatchingResults_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the SurfaceModelMatchingResults entity.</param>
    public SurfaceModelMatchingResults_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }

    /// <summary>
    /// The select by imageset.
    /// </summary>
    /// <param name="imageSetId">The image set id to filter by.</param>
    public SurfaceModelMatchingResults_rowdata SelectByImageSetId(Guid imageSetId)
    {
      // One result row is expected per image set. Deleted rows are ignored, and null is returned
      // when none exists.
      string whereClause = "surfaceModelImageSetFk = @imageSetId";

      string preparedCommand = GetStandardSelect(false, whereClause);
      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@imageSetId", DbType.Guid, imageSetId);

        // If several live rows match, the row returned depends on doSelectOneQuery and the order
        // the database gives.
        return doSelectOneQuery(command);
      }
    }
  }
}
