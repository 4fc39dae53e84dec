/*
 * Disables and rebuilds SQL Server nonclustered indexes on dbo tables over one caller-supplied
 * connection, which must already be open because nothing here opens it. Table names come from
 * INFORMATION_SCHEMA for the connection's current database. Index names come from sys.indexes and
 * are cached per table for the helper's lifetime. Each index is then altered with its own ALTER
 * INDEX statement, optionally inside the caller's transaction. Clustered indexes are never
 * touched, since the index query filters on NONCLUSTERED.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using Silhouette.DataAccess.Extensions;

namespace Silhouette.DataAccess.Framework
{
    public sealed class TableIndexHelper
    {
        private readonly IDbConnection connection;
        /// <summary>
        /// Keyed by table name with the default case-sensitive comparer. Entries are never
        /// refreshed, so indexes created after the first lookup for a table are not seen by this
        /// instance.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyList<string>> indexCache = new Dictionary<string, IReadOnlyList<string>>();

        public TableIndexHelper(IDbConnection connection)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        private IReadOnlyList<string> GetTableNames()
        {
            var tables = new List<string>();
            // Restricting the query to the connection's catalog and to BASE TABLE excludes views
            // and tables in other schemas.
            const string query = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='dbo' AND TABLE_TYPE = 'BASE TABLE' AND TABLE_CATALOG=@Catalog";
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                command.AddParameterWithValue("@Catalog", DbType.String, connection.Database);
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add((string) reader[0]);
                    }
                }
            }

            return tables;
        }

        public void DisableAllIndexes()
        {
            // Runs without a transaction, and the per-table calls below then pass none either.
            var tableNames = GetTableNames();
            foreach (var tableName in tableNames)
            {
                DisableIndexes(tableName);
            }
        }

        public void RebuildAllIndexes()
        {
            // REBUILD re-enables a disabled index, which makes this the counterpart to
            // DisableAllIndexes.
            var tableNames = GetTableNames();
            foreach (var tableName in tableNames)
            {
                EnableIndexes(tableName);
            }
        }

        public void DisableIndexes(string tableName, IDbTransaction transaction = null)
        {
            var indexNames = GetNonClusteredIndexNames(tableName, transaction);
            foreach (var indexName in indexNames)
            {
                SetIndexStatus(tableName, indexName, false, transaction);
            }
        }

        public void EnableIndexes(string tableName, IDbTransaction transaction = null)
        {
            var indexNames = GetNonClusteredIndexNames(tableName, transaction);
            foreach (var indexName in indexNames)
            {
                SetIndexStatus(tableName, indexName, true, transaction);
            }
        }

        private IReadOnlyList<string> GetNonClusteredIndexNames(string tableName, IDbTransaction transaction)
        {
            if (!indexCache.TryGetValue(tableName, out var indexNames))
            {
                indexNames = GetNonClusteredIndexNamesImpl(tableName, transaction);
                // The list is cached whether or not it is empty, so a table with no nonclustered
                // indexes is queried only once.
                indexCache.Add(tableName, indexNames);
            }

            return indexNames;
        }

        private IReadOnlyList<string> GetNonClusteredIndexNamesImpl(string tableName, IDbTransaction transaction)
        {
            const string query = @"select i.name from sys.indexes i inner join sys.tables t on i.object_id = t.object_id inner join sys.schemas s ON t.schema_id = s.schema_id where t.name = @TableName and s.name = 'dbo' and i.type_desc = 'NONCLUSTERED'";
            var indexes = new List<string>();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                // Attaching the caller's transaction lets this query run on a connection that has
                // a pending transaction.
                command.Transaction = transaction;
                command.AddParameterWithValue("@TableName", DbType.String, tableName);
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string indexName = (string) reader[0];
                        indexes.Add(indexName);
                    }
                }
            }

            return indexes;
        }

        private void SetIndexStatus(string tableName, string indexName, bool enable, IDbTransaction transaction)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                string statusText = enable ? "REBUILD" : "DISABLE";
                // Closing brackets are doubled so names stay inside the bracket-quoted identifier;
                // for example, index a]b becomes [a]]b].
                command.CommandText = "ALTER INDEX [" + indexName.Replace("]", "]]") + "] ON [" + tableName.Replace("]", "]]") + "] " + statusText;
                command.Transaction = transaction;
                command.ExecuteNonQuery();
            }
        }
    }
}
