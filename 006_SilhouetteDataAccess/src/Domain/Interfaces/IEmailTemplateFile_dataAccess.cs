using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for e-mail template files. It adds no queries to the generic row store.
    /// </summary>
    public interface IEmailTemplateFile_dataAccess : IDataAccessBase<EmailTemplateFile_rowdata>
    {
    }
}
