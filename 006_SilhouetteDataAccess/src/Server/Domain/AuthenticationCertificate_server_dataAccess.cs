/*
 * Selects authentication certificate rows by state for the server: the newest with state 1, the
 * newest for each state below 2, or every row with a given state. An optional clock is passed
 * through to the base class.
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
    class AuthenticationCertificate_server_dataAccess : AuthenticationCertificate_dataAccess, IAuthenticationCertificate_dataAccess
    {
        public AuthenticationCertificate_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }

        public AuthenticationCertificate_rowdata GetActive()
        {
            // The TOP 1 with ORDER BY expiry DESC chooses, among the rows with state 1, the one
            // that expires last.
            string sql = this.GetBasicTopSelect( false, tableNameAlias + ".[state] = @state", "1") + " ORDER BY " + tableNameAlias + ".expiry DESC";

            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@state", DbType.Int16, 1);

                return doSelectOneQuery(command);
            }
        }

        public IReadOnlyList<AuthenticationCertificate_rowdata> GetCurrent()
        {
            // ROW_NUMBER ranks the non-deleted rows of each state below 2 by expiry, latest first,
            // so ordr = 1 leaves at most one row per state. When two rows have the same expiry,
            // which one is chosen is not fixed. The result is ordered by state descending, so the
            // state 1 row comes before the state 0 row.
            string sql = $@"
WITH [current] AS (
  SELECT  ROW_NUMBER() OVER (PARTITION BY {this.tableNameAlias}.[state] ORDER BY {this.tableNameAlias}.expiry DESC) AS ordr,
          {this.tableNameAlias}.id
  FROM    {this.tableName} {this.tableNameAlias}
  WHERE   {this.tableNameAlias}.isDeleted = 0
          AND {this.tableNameAlias}.[state] < 2
)
SELECT  {this.standardColumns}
FROM    {this.tableName} {this.tableNameAlias}
INNER JOIN [current] c ON {this.tableNameAlias}.id = c.id
WHERE   c.ordr = 1
        AND {this.tableNameAlias}.[state] < 2
        AND {this.tableNameAlias}.isDeleted = 0
ORDER BY {this.tableNameAlias}.[state] DESC";

            using (IDbCommand command = this.GetCommand(sql))
            {
                return this.doSelectQuery(command);
            }
        }

        public IReadOnlyList<AuthenticationCertificate_rowdata> GetByState(CertificateState state)
        {
            string sql = this.GetStandardSelect(false, tableNameAlias + ".[state] = @state");
            using (IDbCommand command = GetCommand(sql))
            {
                // The enum is cast to Int16 to match the DbType of the parameter.
                command.AddParameterWithValue("@state", DbType.Int16, (Int16)state);

                return doSelectQuery(command);
            }
        }
    }
}
