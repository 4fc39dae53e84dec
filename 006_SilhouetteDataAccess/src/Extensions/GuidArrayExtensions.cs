/*
 * Packs Guids into a one-column DataTable and wraps it as a structured SqlParameter for the server
 * table type dbo.idTable, whose shape must match the single id column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Silhouette.DataAccess.Extensions
{
    public static class GuidArrayExtensions
    {
        public static SqlParameter ToIdTableParameter(this IEnumerable<Guid> ids, string parameterName)
        {
            return new SqlParameter(parameterName, SqlDbType.Structured)
            {
                TypeName = "dbo.idTable",
                Value = ids.ToIdTable(),
            };
        }

        public static DataTable ToIdTable(this IEnumerable<Guid> ids)
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(Guid));

            // A null sequence yields an empty table, so the parameter still carries zero rows.
            if (ids == null)
            {
                return table;
            }

            foreach (var id in ids)
            {
                table.Rows.Add(id);
            }
            return table;
        }
    }
}
