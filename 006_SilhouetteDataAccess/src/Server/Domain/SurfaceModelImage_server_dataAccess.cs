using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for SurfaceModelImage
  /// Implements ISurfaceModelImage_dataAccess
  /// </summary>
  internal partial class SurfaceModelImage_server_dataAccess : SurfaceModelImage_dataAccess, ISurfaceModelImage_dataAccess
  {
    /// <summary>
    /// The SurfaceModelImage_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the SurfaceModelImage entity.</param>
    public SurfaceModelImage_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }

    /// <summary>
    /// Select an individual image.
    /// </summary>
    /// <param name="surfaceModelImageSetId">Surface model image set containing the image</param>
    /// <param name="imageIndex">Image index</param>
    /// <returns>The matching image - or null</returns>
    public SurfaceModelImage_rowdata SelectByImageSetAndIndex(Guid surfaceModelImageSetId, int imageIndex)
    {
      // The set id together with the image index should identify one image. Deleted images are
      // ignored.
      const string whereClause = "surfaceModelImageSetFk = @surfaceModelImageSetId AND imageIndex = @imageIndex";

      string preparedCommand = GetStandardSelect(false, whereClause);
      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@surfaceModelImageSetId", DbType.Guid, surfaceModelImageSetId);
        command.AddParameterWithValue("@imageIndex", DbType.Int32, imageIndex);

        // This returns null when no live image exists at that index.
        return doSelectOneQuery(command);
      }
    }

    /// <summary>
    /// Select images for an image set.
    /// </summary>
    /// <param name="surfaceModelImageSetId"></param>
    /// <returns></returns>
    public List<SurfaceModelImage_rowdata> SelectByImageSet(Guid surfaceModelImageSetId)
    {
      const string whereClause = "surfaceModelImageSetFk = @surfaceModelImageSetId";

      string preparedCommand = GetStandardSelect(false, whereClause);
      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@surfaceModelImageSetId", DbType.Guid, surfaceModelImageSetId);
        return doSelectQuery(command);
      }
    }

    /// <summary>
    /// Count by set.
    /// </summary>
    /// <param name="surfaceModelImageSetId">The imageSet</param>
    /// <param name="state">The status</param>
    /// <returns></returns>
    public int CountBySet(Guid surfaceModelImageSetId, SurfaceModelImageStatus? state)
    {
      // The spaces around the clause keep it apart from the SQL that GetStandardCount adds on
      // either side.
      string whereClause = " surfaceModelImageSetFk = @SurfaceModelImageSetFk ";

      // With a null state, every non-deleted image in the set is counted whatever its status.
      if (state.HasValue)
      {
        whereClause += " AND state = @State ";
      }

      string preparedCommand = GetStandardCount(false, whereClause);
      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@SurfaceModelImageSetFk", DbType.Guid, surfaceModelImageSetId);

        if (state.HasValue)
        {
          // The status is stored as its enum integer, so renumbering SurfaceModelImageStatus
          // changes what is counted.
          command.AddParameterWithValue("@State", DbType.Int32, (int)state.Value);
        }
        return (int)DoScalarQuery(command);
      }
    }
  }
}
