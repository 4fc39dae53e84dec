/*
 * Declares data access for wound state display rows, adding to the base operations a single-row
 * lookup by attribute lookup id.
 */
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IWoundStateDisplay_dataAccess : IDataAccessBase<WoundStateDisplay_rowdata>
    {
        WoundStateDisplay_rowdata SelectByAttributeLookup(Guid attributeLookupId, bool includeDeleted);
    }
}
