using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for outline detection log entries. It adds no queries to the generic row store.
    /// </summary>
    public interface IOutlineDetectionLog_dataAccess : IDataAccessBase<OutlineDetectionLog_rowdata>
    {
    }
}
