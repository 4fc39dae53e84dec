using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Schema, bulk-copy and conversion helpers that work with both SQL Server and compact
    /// connections where IDbConnection is accepted.
    /// </summary>
    public static class DatabaseUtil
    {
        // This is a snippet of the VERSION() object in SQL Server
        // For SQL 2017: Microsoft SQL Server 2017 (RTM-CU9) (KB4508218) – 14.0.3223.3 (X64)
        public sealed class SqlServerVersionDetails
        {
            public SqlServerVersionDetails(string version, Version productVersion)
            {
                this.Version = version ?? throw new ArgumentNullException("version");
                this.ProductVersion = productVersion ?? throw new ArgumentNullException("productVersion");
            }

            public string Version { get; }

            // Product version numbers can be found here:
            // https://buildnumbers.wordpress.com/sqlserver/ or by executing:
            //   select SERVERPROPERTY ('ProductVersion')
            public Version ProductVersion { get; }
            /// <summary>
            /// Major version 11 and above counts as supported.
            /// </summary>
            public bool IsSupportedBySilhouette => this.ProductVersion.Major >= 11;

            public override string ToString()
            {
                return this.Version;
            }
        }

        public static IReadOnlyList<string> GetColumnNamesForTable(IDbConnection connection, string tableName)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            var list = new List<string>();

            using (var cmd = connection.CreateCommand())
            {
                // The parameter matches the name across every schema, so tables with the same name
                // in two schemas return merged columns.
                cmd.CommandText = "select COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @tableName";
                var tableNameParameter = cmd.CreateParameter();
                tableNameParameter.ParameterName = "@tableName";
                tableNameParameter.Value = tableName;
                cmd.Parameters.Add(tableNameParameter);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0));
                    }
                }
            }

            return list;
        }

        public static IReadOnlyList<string> GetTableNames(this IDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            var list = new List<string>();

            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Begins a bulk copy operation on the provided connection.
        /// The connection will be opened by the caller (because the caller may provide transaction, the caller
        /// needs to know when the connection was opened in order to correctly call
        /// <see cref="SqlBulkCopy.WriteToServer(DataTable)"/>.
        /// </summary>
        /// <param name="connection">The SQL Managed Provider Connection to perform the bulk copy operation on.</param>
        /// <param name="tableName">The name of the table to copy to.</param>
        /// <param name="dataTable">InMemory Collection of rows/columns to copy into the table.</param>
        /// <param name="columns">Column names to copy.</param>
        /// <param name="timeout">Timeout before giving up on the copy operation.  If NULL then ~2 minutes will be given.</param>
        /// <param name="externalTransaction">External transaction to use. If no external transaction, use an internal
        /// one.</param>
        public static void PerformBulkCopy(
            SqlConnection connection,
            string tableName,
            DataTable dataTable,
            IEnumerable<string> columns,
            TimeSpan? timeout = null,
            SqlTransaction externalTransaction = null)
        {
            var bulkCopyOptions =
                SqlBulkCopyOptions.CheckConstraints | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls;
            // With no external transaction, each batch gets its own internal transaction. Earlier
            // batches stay committed if a later one fails.
            bulkCopyOptions = externalTransaction == null
                ? bulkCopyOptions | SqlBulkCopyOptions.UseInternalTransaction
                : bulkCopyOptions;
            using (var bulkCopy = new SqlBulkCopy(connection, bulkCopyOptions, externalTransaction))
            {
                // Bracket quoting here does not escape a closing bracket inside the name, unlike
                // GetPrimaryKeys.
                bulkCopy.DestinationTableName = "[" + tableName + "]";
                // With 1000 rows per batch, 2500 rows are sent in three batches.
                bulkCopy.BatchSize = 1000;
                if (timeout != null)
                {
                    // Fractional seconds are truncated, so 90.9 seconds becomes 90.
                    bulkCopy.BulkCopyTimeout = (int)timeout.Value.TotalSeconds;
                }

                foreach (var column in columns)
                {
                    bulkCopy.ColumnMappings.Add(column, column);
                }

                bulkCopy.WriteToServer(dataTable);
            }
        }

        public static HashSet<Guid> GetPrimaryKeys(this IDbConnection connection, string tableName)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            var list = new HashSet<Guid>();

            using (var cmd = connection.CreateCommand())
            {
                // Assumes the table has a uniqueidentifier column named id. Any other type makes
                // GetGuid throw.
                cmd.CommandText = "SELECT id FROM [" + tableName.Replace("]", "]]") + "]";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetGuid(0));
                    }
                }
            }

            return list;
        }

        public static SqlServerVersionDetails GetSqlServerInformation(IDbConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "select @@VERSION as [version], SERVERPROPERTY ('ProductVersion') as [productVersion]";
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException("GetSqlServerInformation query returned no information");
                    }

                    var versionOrdinal = reader.GetOrdinal("version");
                    var versionMultiLines = reader.GetString(versionOrdinal);
                    // @@VERSION spans several lines, so it is flattened into one line for logging.
                    var version = versionMultiLines.Replace('\n', ' ').Replace("\r", string.Empty);

                    var productVersionOrdinal = reader.GetOrdinal("productVersion");
                    var productVersionString = reader.GetString(productVersionOrdinal);

                    return new SqlServerVersionDetails(version, new Version(productVersionString));
                }
            }
        }

        /// <summary>
        /// Parses an object into the desired type
        /// </summary>
        public static T Parse<T>(object value)
        {
            if (value == null || value is DBNull)
            {
                // Null and DBNull both map to default(T), so an int column gives 0, not an error.
                return default(T);
            }

            if (value is T castValue)
            {
                return castValue;
            }

            Type resultType = typeof(T);
            resultType = Nullable.GetUnderlyingType(resultType) ?? resultType;
            if (resultType.IsEnum)
            {
                // Enum.ToObject rejects floating values, so they are first converted to the enum's
                // integer type, for example 2.0 becoming 2.
                if (value is float || value is double || value is decimal)
                {
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(resultType), CultureInfo.InvariantCulture);
                }

                return (T)Enum.ToObject(resultType, value);
            }

            // Nullable targets convert to their underlying type, so "5" parsed as int? yields 5.
            return (T)Convert.ChangeType(value, resultType, CultureInfo.InvariantCulture);
        }
    }
}
