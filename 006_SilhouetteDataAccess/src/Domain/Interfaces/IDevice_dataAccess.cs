using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for devices. It adds no queries to the generic row store.
    /// </summary>
    public interface IDevice_dataAccess : IDataAccessBase<Device_rowdata>
    {
    }
}
