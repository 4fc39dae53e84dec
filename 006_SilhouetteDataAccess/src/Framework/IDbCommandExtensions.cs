/*
 * Adds a named, typed parameter to a command in one call, sending a null value as DBNull.Value so
 * SQL NULL is passed instead of the parameter being treated as missing.
 */
using System.Data;
using System.Data.SqlClient;

namespace Silhouette.DataAccess.Framework
{
    public static class IDbCommandExtensions
    {
        public static IDbDataParameter AddParameterWithValue(this IDbCommand cmd, string paramName, DbType dataType, object value)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = paramName;
            param.DbType = dataType;
            param.Value = value ?? System.DBNull.Value;

            cmd.Parameters.Add(param);
            return param;
        }

        /// <summary>
        /// Same as AddParameterWithValue but sets the provider-specific SqlDbType directly, for
        /// types that DbType does not map exactly.
        /// </summary>
        public static IDbDataParameter AddSqlParameterWithValue(this SqlCommand cmd, string paramName, SqlDbType dataType, object value)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = paramName;
            param.SqlDbType = dataType;
            param.Value = value ?? System.DBNull.Value;

            cmd.Parameters.Add(param);
            return param;
        }
    }
}
