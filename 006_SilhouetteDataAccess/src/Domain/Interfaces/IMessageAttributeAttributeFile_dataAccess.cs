using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for files attached to message attributes. It adds no queries to the generic row store.
    /// </summary>
    public interface IMessageAttributeAttributeFile_dataAccess : IDataAccessBase<MessageAttributeAttributeFile_rowdata>
    {
    }
}
