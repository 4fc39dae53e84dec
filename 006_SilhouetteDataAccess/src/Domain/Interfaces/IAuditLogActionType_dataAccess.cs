/*
 * Extends the generic row data-access base with one query that lists action-type rows for a given
 * audit log action identifier.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface IAuditLogActionType_dataAccess : IDataAccessBase<AuditLogActionType_rowdata>
	{
		IReadOnlyList<AuditLogActionType_rowdata> SelectByAuditLogAction(Guid auditLogActionId);
	}
}
