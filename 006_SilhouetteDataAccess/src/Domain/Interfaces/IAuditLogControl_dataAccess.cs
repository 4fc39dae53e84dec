using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for audit log control rows, selected by object type name.
    /// </summary>
    public interface IAuditLogControl_dataAccess : IDataAccessBase<AuditLogControl_rowdata>
    {
        /// <summary>
        /// Selects all AuditLogControl records for an objecttype.
        /// </summary>
        List<AuditLogControl_rowdata> Select(string objectType);
    }
}
