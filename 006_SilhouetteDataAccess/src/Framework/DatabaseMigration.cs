/*
 * Copies data table by table from a SQL Server Compact database into a SQL Server database. The
 * target is first emptied through DatabaseCleanup.DeleteAllData, whose result lists referencing
 * tables first. Reversing that list makes BulkCopyData load referenced tables before the tables
 * that point at them, so foreign keys are met as rows arrive. Each table is streamed with
 * SqlBulkCopy using name-for-name column mappings, minus the columns in TableColumnsNotToMigrate,
 * which DatabaseMigrationVerifier also reads so it can ignore those columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Linq;
using log4net;
using Silhouette.Common.Util;

namespace Silhouette.DataAccess.Framework
{
    public sealed class DatabaseMigration : IMigrateData
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseMigration));
        
        /// <summary>
        /// Source columns left uncopied, per table. Keys must match the table name exactly, while
        /// column names are compared ignoring case; a table with no entry has every column copied.
        /// </summary>
        public static readonly Dictionary<string, List<string>> TableColumnsNotToMigrate = new Dictionary<string, List<string>>
                                                                                               {
                                                                                                 {
                                                                                                   "BoundryFragment",
                                                                                                   new List<string>
                                                                                                     {
                                                                                                       "isTissueFragment",
                                                                                                       "tissueTypeA",
                                                                                                       "tissueTypeAPercentage",
                                                                                                       "tissueTypeB",
                                                                                                       "tissueTypeBPercentage",
                                                                                                     }
                                                                                                 },
                                                                                                 {
                                                                                                   "Unit",
                                                                                                   new List<string>
                                                                                                     {
                                                                                                       "powerFrequency",
                                                                                                     }
                                                                                                 }
                                                                                               };

        /// <summary>
        /// The table list comes from the SQL Server side, so each of those tables must also exist
        /// in the source, where its SELECT would otherwise fail. The delete is not wrapped in a
        /// transaction with the copy, so a failing table leaves the target holding only the tables
        /// copied before it.
        /// </summary>
        public void MigrateDataToSqlExpress(SqlCeConnection ceConnection, SqlConnection expressDbConnection)
        {
            if (ceConnection == null)
            {
                throw new ArgumentNullException("ceConnection");
            }

            if (expressDbConnection == null)
            {
                throw new ArgumentNullException("expressDbConnection");
            }

            Log.DebugFormat("Migrating data from {0} to {1}", ceConnection.DataSource, expressDbConnection.DataSource);

            using (var migrationStopwatch = new StopwatchWrapper("Database Migration", Log))
            {
                // The defaults apply: AuditLogControl is emptied too, no transaction is used, and
                // indexes are toggled for the listed tables.
                string[] databaseTables = DatabaseCleanup.DeleteAllData(expressDbConnection);
                migrationStopwatch.LogElapsedTime("Delete all data from SQL Express");

                // If the deletion order is [Child, Parent], with Child referencing Parent, the
                // copy order is [Parent, Child].
                BulkCopyData(ceConnection, expressDbConnection, Enumerable.Reverse(databaseTables));

                migrationStopwatch.LogElapsedTime("Copy data from SQL-CE to SQL Express");
            }

            Log.Debug("Completed migrating data");
        }

        /// <summary>
        /// Tables are processed strictly in the given order, and the first failing table stops the
        /// loop by rethrowing.
        /// </summary>
        private static void BulkCopyData(SqlCeConnection ceConnection, SqlConnection sqlExpressConnection, IEnumerable<string> tablesToCopy)
        {
            foreach (string tableName in tablesToCopy)
            {
                // Column names are read from the source once and used as both source and
                // destination names, so the target needs a column of the same name for each copied
                // one.
                IEnumerable<string> columnNames = DatabaseUtil.GetColumnNamesForTable(ceConnection, tableName).ToArray();

                using (var ceCommand = ceConnection.CreateCommand())
                {
                    ceCommand.CommandText = "SELECT * FROM " + tableName;

                    // KeepNulls writes source nulls instead of the target's column defaults.
                    // UseInternalTransaction commits each batch on its own, so a failing table
                    // does not roll back tables copied earlier.
                    var bulkCopyOptions = SqlBulkCopyOptions.KeepNulls | SqlBulkCopyOptions.UseInternalTransaction;
                    using (var resultSet = ceCommand.ExecuteResultSet(ResultSetOptions.None))
                    {
                        using (var bulkCopy = new SqlBulkCopy(sqlExpressConnection, bulkCopyOptions, null))
                        {
                            bulkCopy.DestinationTableName = tableName;

                            List<string> columnsExcludedForTable;
                            // A table with no entry leaves columnsExcludedForTable null, which the
                            // test below allows for.
                            TableColumnsNotToMigrate.TryGetValue(tableName, out columnsExcludedForTable);

                            foreach (string column in columnNames)
                            {
                                if (columnsExcludedForTable != null && columnsExcludedForTable.Any(item => string.Equals(item, column, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    Log.DebugFormat("Not copying column {0} from table {1} to SQL Express.", column, tableName);
                                    continue;
                                }

                                // Once mappings exist, only mapped columns are written, so skipped
                                // columns get whatever the target supplies for columns it is not
                                // given.
                                bulkCopy.ColumnMappings.Add(column, column);
                            }

                            Log.DebugFormat("Starting to copy table {0} to SQL Express", tableName);

                            try
                            {
                                bulkCopy.WriteToServer(resultSet);
                            }
                            catch (Exception e)
                            {
                                // The mappings are logged before rethrowing, so a column mismatch
                                // between source and target can be read from the log.
                                Log.Error("Bulk copy error.  Table: " + tableName, e);
                                LogColumnMappings(bulkCopy);
                                throw;
                            }

                            Log.DebugFormat("Finished copying table {0} to SQL Express", tableName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each source and destination pair at Info level; called only on the error path.
        /// </summary>
        private static void LogColumnMappings(SqlBulkCopy bulkCopy)
        {
            foreach (SqlBulkCopyColumnMapping columnMapping in bulkCopy.ColumnMappings)
            {
                Log.Info("Column mapping.  Source: " + columnMapping.SourceColumn + "  Destination: " + columnMapping.DestinationColumn);
            }
        }
    }
}
