/*
 * Attaches a typed, named parameter to a command in one call and returns it so the caller can
 * adjust it further.
 */
using System;
using System.Data;

namespace Silhouette.TokenService.DataAccess
{
    internal static class IDbCommandExtensions
    {
        public static IDbDataParameter AddParameterWithValue(this IDbCommand cmd, string paramName, DbType dataType, object value)
        {
            IDbDataParameter param = cmd.CreateParameter();
            param.ParameterName = paramName;
            param.DbType = dataType;
            // A null argument is stored as DBNull.Value, which ADO.NET providers send as SQL NULL.
            param.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(param);

            return param;
        }
    }
}
