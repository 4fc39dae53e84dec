/*
 * Declares data access for sync conflict log rows, filtered by the object type enum, by the
 * conflict type enum, both nested in SyncConflictLog, or by object id.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ISyncConflictLog_dataAccess : IDataAccessBase<SyncConflictLog_rowdata>
    {
        List<SyncConflictLog_rowdata> SelectByConflictLogObjectType(SyncConflictLog.ConflictLogObjectType conflictLogObjectType);

        List<SyncConflictLog_rowdata> SelectByConflictLogType(SyncConflictLog.ConflictLogType conflictLogType);

        List<SyncConflictLog_rowdata> SelectByObjectId(Guid objectId);
    }
}
