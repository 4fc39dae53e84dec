using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for image formats. It adds no queries to the generic row store.
    /// </summary>
    public interface IImageFormat_dataAccess : IDataAccessBase<ImageFormat_rowdata>
    {
    }
}
