using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for external authentication providers. It adds no queries to the generic row store.
    /// </summary>
    public interface IExternalAuthenticationProvider_dataAccess : IDataAccessBase<ExternalAuthenticationProvider_rowdata>
    {
    }
}
