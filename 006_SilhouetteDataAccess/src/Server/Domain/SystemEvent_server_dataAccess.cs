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
  /// Provides data access methods for SystemEvent
  /// Implements ISystemEvent_dataAccess
  /// </summary>
  internal partial class SystemEvent_server_dataAccess : SystemEvent_dataAccess, ISystemEvent_dataAccess
  {
    /// <summary>
    /// The SystemEvent_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the SystemEvent entity.</param>
    public SystemEvent_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }

    /// <summary>
    /// Selects all records optionally based on the system event type, and processed status.
    /// </summary>
    /// <param name="systemEventType">Optional system event type parameter.</param>
    /// <param name="includeProcessedEvents">if set to <c>true</c> include processed events.</param>
    /// <param name="includeDeleted">if set to <c>true</c> include deleted items.</param>
    /// <returns>
    /// The system event records.
    /// </returns>
    public IList<SystemEvent_rowdata> SelectAll(SilhouetteSystemEvent? systemEventType, bool includeProcessedEvents, bool includeDeleted)
    {
      // An empty clause with no type and processed events included selects every row, subject only
      // to includeDeleted.
      string whereClause = String.Empty;

      if (systemEventType.HasValue)
        whereClause = "eventType = @eventType";

      // The AND is added only when a clause already exists, so the SQL never begins with a
      // dangling AND.
      if (!includeProcessedEvents)
      {
        if (String.IsNullOrEmpty(whereClause))
        {
          whereClause = "processedDate IS NULL";
        }
        else
        {
          whereClause += " AND processedDate IS NULL";
        }
      }

      string preparedCommand = GetStandardSelect(includeDeleted, whereClause);
      using (IDbCommand command = GetCommand(preparedCommand))
      {
        // The parameter is added only when the clause refers to it.
        if (systemEventType.HasValue)
          command.AddParameterWithValue("@eventType", DbType.Int32, (int)systemEventType.Value);

        return doSelectQuery(command);
      }
    }

    /// <summary>
    /// Selects non-processed data for the specified system event.
    /// </summary>
    /// <param name="systemEventType"> The system event type.</param>
    /// <param name="batchSize"> Size of the batch.</param>
    /// <returns>The events which have not yet been processed.</returns>
    public IList<SystemEvent_rowdata> SelectNonProcessedByEventType(SilhouetteSystemEvent systemEventType, Int32 batchSize)
    {
      string whereClause = @"eventType = @eventType AND processedDate IS NULL";
      string preparedCommand = GetStandardSelect(false, whereClause);
      // The oldest unprocessed events come first. At most batchSize rows are returned, and a
      // batchSize of 0 returns none.
      preparedCommand += " ORDER BY createdDate OFFSET 0 ROWS FETCH NEXT @fetch ROWS ONLY";

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@fetch", DbType.Int32, batchSize);
        command.AddParameterWithValue("@eventType", DbType.Int32, (int)systemEventType);
        return doSelectQuery(command);
      }
    }

    /// <summary>
    /// This returns the newest unprocessed, non-deleted event of the given type for one object, or
    /// null if there is none.
    /// </summary>
    public SystemEvent_rowdata SelectNonProcessedByEventType(SilhouetteSystemEvent systemEventType, Guid objectId)
    {
      const string whereClause = @"eventType = @eventType AND objectId = @objectId AND processedDate IS NULL AND isDeleted = 0";
      string preparedCommand = GetStandardSelect(false, whereClause);
      // Descending createdDate makes the newest pending event the one returned when several exist.
      preparedCommand += " ORDER BY createdDate DESC";

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@eventType", DbType.Int32, (int)systemEventType);
        command.AddParameterWithValue("@objectId", DbType.Guid, objectId);
        return doSelectOneQuery(command);
      }
    }
  }
}
