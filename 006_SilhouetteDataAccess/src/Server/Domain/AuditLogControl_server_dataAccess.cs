/*
 * Reads a single page of audit log control rows for the server, using the base class helpers for
 * the standard select, the general ordering and pagination.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using System.Data.SqlClient;

namespace Silhouette.DataAccess.Server.Domain
{
class AuditLogControl_server_dataAccess : AuditLogControl_dataAccess, IAuditLogControl_dataAccess
{

    public AuditLogControl_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
    {
    }

    public List<AuditLogControl_rowdata> SelectSubset( int startRow, int endRow )
    {
        // The startRow and endRow bounds and the general ORDER BY are passed to the pagination
        // helper, so each page is cut from one consistent ordering.
        string sql = this.GetPaginateSql(this.GetStandardSelect(false, null), string.Empty, this.GetGeneralOrderByString(), this.tableNameAlias, startRow, endRow);
        using (SqlCommand command = new SqlCommand(sql))
        {
            return this.doSelectQuery(command);
        }
    }
}


}
