using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for the units of a data archive. It adds no queries to the generic row store.
    /// </summary>
    public interface IDataArchiveUnit_dataAccess : IDataAccessBase<DataArchiveUnit_rowdata>
    {
    }
}
