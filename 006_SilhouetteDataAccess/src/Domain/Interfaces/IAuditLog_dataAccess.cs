using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for audit log rows. LogChanges takes items of the
    /// AuditLog.LogItems type rather than row classes.
    /// </summary>
    public interface IAuditLog_dataAccess : IDataAccessBase<AuditLog_rowdata>
    {
	    /// <summary>
	    /// Logs the changes for a list of AuditLog items.
	    /// </summary>
	    /// <param name="items">The items.</param>
        void LogChanges(List<AuditLog.LogItems> items);

        /// <summary>
        /// Select all AuditLog records for a particular object.
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <param name="objectProperty">The object property.</param>
        int CountForObjectPropertyObjectId(System.Guid objectId, string objectProperty);

        /// <summary>
        /// Selects the for object property object identifier.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="objectProperty">The object property.</param>
        List<AuditLog_rowdata> SelectForObjectPropertyObjectId(System.Guid objectId, string objectProperty);
    }
}
