/*
 * Declares data access for wound state attributes, adding to the base operations a lookup per
 * wound state with an includeDeleted flag.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IWoundStateAttribute_dataAccess : IDataAccessBase<WoundStateAttribute_rowdata>
    {
        IList<WoundStateAttribute_rowdata> SelectByWoundState(Guid woundStateId, bool includeDeleted);
    }
}
