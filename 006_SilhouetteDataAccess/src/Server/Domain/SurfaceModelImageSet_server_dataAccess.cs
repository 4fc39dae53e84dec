using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for SurfaceModelImageSet
  /// Implements ISurfaceModelImageSet_dataAccess
  /// </summary>
  internal partial class SurfaceModelImageSet_server_dataAccess : SurfaceModelImageSet_dataAccess, ISurfaceModelImageSet_dataAccess
  {
    /// <summary>
    /// The SurfaceModelImageSet_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the SurfaceModelImageSet entity.</param>
    public SurfaceModelImageSet_server_dataAccess(IDataAccess connection, IClock clock=null) : base(connection, clock)
    {
    }

    /// <summary>
    /// Select by main image record
    /// </summary>
    /// <param name="imageCaptureId">Image capture id</param>
    /// <returns>Row data, if it exists</returns>
    public SurfaceModelImageSet_rowdata SelectByMainImage(Guid imageCaptureId)
    {
      // Only non-deleted sets are searched. If several match, doSelectOneQuery decides which one
      // is returned.
      const string whereClause = "mainImageFk = @imageCaptureId";

      string preparedCommand = GetStandardSelect(false, whereClause);
      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@imageCaptureId", DbType.Guid, imageCaptureId);
        return doSelectOneQuery(command);
      }
    }

    /// <summary>
    /// Select image sets that are not accepted and are older than the provided time (UTC).
    /// </summary>
    /// <param name="olderThanDateTimeUtc">The time (UTC).</param>
    /// <returns> List of records </returns>
    public List<SurfaceModelImageSet_rowdata> SelectNotAcceptedData(DateTime olderThanDateTimeUtc)
    {
      // Sets still not accepted after the cutoff are selected. serverChangeDate is compared
      // directly, so callers must pass a UTC value.
      const string whereClause = "acceptedByUser = 0 AND serverChangeDate < @olderThanDateTime";

      string preparedCommand = GetStandardSelect(false, whereClause);
      using (IDbCommand command = GetCommand(preparedCommand))
      {
        // DbType.DateTime has no time zone. The Kind of the value passed in is not converted here.
        command.AddParameterWithValue("@olderThanDateTime", DbType.DateTime, olderThanDateTimeUtc);
        return doSelectQuery(command);
      }
    }
  }
}
