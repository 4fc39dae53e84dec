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
  /// Provides data access methods for SyncConflictLog
  /// Implements ISyncConflictLog_dataAccess
  /// </summary>
  internal partial class SyncConflictLog_server_dataAccess : SyncConflictLog_dataAccess, ISyncConflictLog_dataAccess
  {
    /// <summary>
    /// The SyncConflictLog_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the SyncConflictLog entity.</param>
    public SyncConflictLog_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }

    /// <summary>
    /// Selects all records by object type.
    /// </summary>
    /// <param name="conflictLogObjectType">The conflict log object type.</param>
    /// <returns>All records with the specified object type.</returns>
    public List<SyncConflictLog_rowdata> SelectByConflictLogObjectType(SyncConflictLog.ConflictLogObjectType conflictLogObjectType)
    {
      // Deleted log rows are excluded. The enum is sent as its integer value.
      string preparedCommand = GetStandardSelect(false, @"objectType = @conflictLogObjectType");

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@conflictLogObjectType", DbType.Int32, (int)conflictLogObjectType);
        return doSelectQuery(command);
      }
    }

    /// <summary>
    /// Selects all records by conflict log type.
    /// </summary>
    /// <param name="conflictLogType">The type of the conflict log.</param>
    /// <returns>All records with the conflict log type specified.</returns>
    public List<SyncConflictLog_rowdata> SelectByConflictLogType(SyncConflictLog.ConflictLogType conflictLogType)
    {
      // This where clause filters on the conflictType column, using the conflict log type's integer
      // value.
      string preparedCommand = GetStandardSelect(false, @"conflictType = @conflictLogType");

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        // The parameter name must match @conflictLogType in the where clause above.
        command.AddParameterWithValue("@conflictLogType", DbType.Int32, (int)conflictLogType);
        return doSelectQuery(command);
      }
    }
    
    /// <summary>
    /// Selects all records associated with a specific object id.
    /// </summary>
    /// <param name="objectId">The object id.</param>
    /// <returns>All records with the associated object id.</returns>
    public List<SyncConflictLog_rowdata> SelectByObjectId(Guid objectId)
    {
      // Every non-deleted conflict entry recorded against the object is returned. There may be
      // none or several.
      string preparedCommand = GetStandardSelect(false, @"objectId = @objectId");

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@objectId", DbType.Guid, objectId);
        return doSelectQuery(command);
      }
    }
  }
}
