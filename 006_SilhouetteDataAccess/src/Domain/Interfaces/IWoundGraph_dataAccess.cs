/*
 * Declares data access for wound graphs, adding to the base operations a full listing with an
 * includeDeleted flag.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IWoundGraph_dataAccess : IDataAccessBase<WoundGraph_rowdata>
    {
        List<WoundGraph_rowdata> SelectAllWoundGraph(bool includeDeleted);
    }
}
