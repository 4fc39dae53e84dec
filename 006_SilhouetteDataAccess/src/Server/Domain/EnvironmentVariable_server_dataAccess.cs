/*
 * Looks up environment variables by name, returning either just the value column as a scalar or
 * the whole row mapped to a row object.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Data;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class EnvironmentVariable_server_dataAccess : EnvironmentVariable_dataAccess, IEnvironmentVariable_dataAccess
    {
        public EnvironmentVariable_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

        public string GetValueByName(string variableName)
        {
            // Neither query here filters on a deleted flag; the name is the only condition.
            const string SQL = "SELECT value FROM EnvironmentVariable WHERE name = @variable";

            using (var cmd = GetCommand(SQL))
            {
                cmd.AddParameterWithValue("@variable", DbType.String, variableName);

                // The scalar is cast straight to string, so the value column has to hold text.
                return (string)DoScalarQuery(cmd);
            }
        }

        public EnvironmentVariable_rowdata LoadByName(string variableName)
        {
            const string SQL = "SELECT * FROM EnvironmentVariable WHERE name = @variable";

            using (var cmd = GetCommand(SQL))
            {
                cmd.AddParameterWithValue("@variable", DbType.String, variableName);

                // Returns the single row that doSelectOneQuery maps for this name.
                return doSelectOneQuery(cmd);
            }
        }
    }
}
