/*
 * Reads dashboards for the server: those a staff user can use through their roles, and every
 * non-deleted dashboard in the general order.
 */
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using System;
using System.Data;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    class Dashboard_server_dataAccess : Dashboard_dataAccess, IDashboard_dataAccess
    {
        public Dashboard_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }

        public IReadOnlyList<Dashboard_rowdata> GetUsableDashboardsByUser( Guid staffUserId )
        {
            // Follows the chain dashboard → RoleDashboard → Role → StaffUserRole, and every link
            // must not be deleted. DISTINCT keeps a dashboard granted through several of the
            // user's roles from being returned more than once. The results are sorted by name.
            string sql = $@"SELECT DISTINCT {this.tableNameAlias}.* FROM Dashboard {this.tableNameAlias}
        INNER JOIN RoleDashboard rd on {this.tableNameAlias}.id = rd.DashboardFk
        INNER JOIN Role r on r.id = rd.roleFk
        INNER JOIN StaffUserRole sur on r.id = sur.roleFk
        WHERE sur.staffUserFk = @StaffUserId AND {this.tableNameAlias}.isDeleted = 0 AND r.isDeleted = 0 AND rd.isDeleted = 0 AND sur.isDeleted = 0
        ORDER BY {this.tableNameAlias}.name";

            using (IDbCommand command = this.GetCommand(sql))
            {
                command.AddParameterWithValue( "@StaffUserId", DbType.Guid, staffUserId );

                return this.doSelectQuery(command);
            }
        }

        public IReadOnlyList<Dashboard_rowdata> SelectAll()
        {
            // The empty filter means only the standard select conditions apply. The general ORDER
            // BY is appended after them.
            var sql = this.GetStandardSelect(false, string.Empty) + " " + this.GetGeneralOrderByString();
            using (IDbCommand command = GetCommand(sql))
            {
                return doSelectQuery(command);
            }
        }
    }
}
