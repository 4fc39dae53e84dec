using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for background table sync state. It adds no queries to the generic row store.
    /// </summary>
    public interface IBackgroundTableSync_dataAccess : IDataAccessBase<BackgroundTableSync_rowdata>
    {
    }
}
