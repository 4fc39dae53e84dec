/*
 * Checks that a SQL Server Compact database and a SQL Server database agree after migration,
 * throwing DatabaseMigrationVerifierExeception at the first problem found. For each source table
 * outside TablesToExclude it requires a target table of the same name and every source column in
 * it, except those DatabaseMigration leaves uncopied. It also requires the same primary-key set on
 * both sides. With verifyRows set, it loads both tables, drops binary and uncopied columns, and
 * compares rows matched by id, logging every mismatch before failing.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using log4net;
using Silhouette.Common.Util;

namespace Silhouette.DataAccess.Framework
{
    public sealed class DatabaseMigrationVerifier : IVerifyMigrations
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseMigrationVerifier));

        /// <summary>
        /// Tables left out of every check; the set uses the default comparer, so names must match
        /// case exactly.
        /// </summary>
        private static readonly HashSet<string> TablesToExclude = new HashSet<string>
                                                                    {
                                                                      "SynchronisableSetting",
                                                                      "TissueType",
                                                                    };
        
        /// <summary>
        /// Version is left out of the key check and the row comparison, but its table and column
        /// checks still run.
        /// </summary>
        private static readonly HashSet<string> TablesToExcludeFromPrimaryKeyCheck = new HashSet<string>
                                                                                       {
                                                                                         "Version",
                                                                                       };

        /// <summary>
        /// With verifyRows false only structure and keys are compared; true also loads every
        /// checked table from both sides fully into memory.
        /// </summary>
        public void VerifyData(IDbConnection sqlCompactConnection, IDbConnection sqlExpressDbInstanceConnection, bool verifyRows = false)
        {
            if (sqlCompactConnection == null)
            {
                throw new ArgumentNullException("sqlCompactConnection");
            }

            if (sqlExpressDbInstanceConnection == null)
            {
                throw new ArgumentNullException("sqlExpressDbInstanceConnection");
            }

            Log.Debug(string.Format("Starting database migration verification.  Verify rows: {0}", verifyRows));

            using (var stopwatchWrapper = new StopwatchWrapper("Database Migration Verifier", Log))
            {
                Verify(sqlCompactConnection, sqlExpressDbInstanceConnection, verifyRows);

                stopwatchWrapper.LogElapsedTime("Verify database migration");
            }

            Log.Debug("Complete database migration verification");
        }

        /// <summary>
        /// Table and column names must match case exactly. Tables and columns present only in the
        /// target are not reported, because only the source side is walked.
        /// </summary>
        private void Verify(IDbConnection sqlCompactConnection, IDbConnection sqlExpressConnection, bool verifyRows = false)
        {
            IReadOnlyList<string> sqlCompactTableNames = sqlCompactConnection.GetTableNames();
            IReadOnlyList<string> sqlExpressTableNames = sqlExpressConnection.GetTableNames();

            foreach (string ceTableName in sqlCompactTableNames.Where(name => !TablesToExclude.Contains(name)))
            {
                // Ensure the table exists within the SQL Express database
                bool tableExists = sqlExpressTableNames.SingleOrDefault(tableName => string.Equals(tableName, ceTableName)) != null;
                if (!tableExists)
                {
                    throw new DatabaseMigrationVerifierExeception("Table '" + ceTableName + "' was not found in SQL Express.");
                }

                CheckColumnsMatch(sqlCompactConnection, sqlExpressConnection, ceTableName);
                
                CheckPrimaryKeys(sqlCompactConnection, sqlExpressConnection, ceTableName);

                if (verifyRows)
                {
                    VerifyTableRows(sqlCompactConnection, sqlExpressConnection, ceTableName);
                }
            }
        }

        /// <summary>
        /// A column DatabaseMigration leaves uncopied counts as present even when the target lacks
        /// it; for example, Unit.powerFrequency may be missing from the target without failing the
        /// check.
        /// </summary>
        private void CheckColumnsMatch(IDbConnection sqlCompactConnection, IDbConnection sqlExpressConnection, string tableName)
        {
            IReadOnlyList<string> ceTableColumnNames = DatabaseUtil.GetColumnNamesForTable(sqlCompactConnection, tableName);
            IReadOnlyList<string> sqlExpressTableColumnNames = DatabaseUtil.GetColumnNamesForTable(sqlExpressConnection, tableName);

            foreach (string ceColumn in ceTableColumnNames)
            {
                bool columnMissing;
                List<string> columnNamesForTable;
                DatabaseMigration.TableColumnsNotToMigrate.TryGetValue(tableName, out columnNamesForTable);
                
                if (columnNamesForTable != null && columnNamesForTable.Any(item => string.Equals(item, ceColumn, StringComparison.InvariantCultureIgnoreCase)))
                {
                    columnMissing = false;
                }
                else
                {
                    // This match is ordinal and case-sensitive, unlike the case-insensitive match
                    // against uncopied columns above.
                    bool columnExists = sqlExpressTableColumnNames.SingleOrDefault(column => string.Equals(column, ceColumn)) != null;
                  
                    columnMissing = !columnExists;
                }

                if (columnMissing)
                {
                    throw new DatabaseMigrationVerifierExeception("Table '" + tableName + "' is missing column '" + ceColumn + "' from SQL Express.");
                }
            }
        }

        /// <summary>
        /// The key sets are compared both ways with Except. For example, source {k1, k2} against
        /// target {k1} fails the first test, and source {k1} against target {k1, k3} fails the
        /// second.
        /// </summary>
        private void CheckPrimaryKeys(IDbConnection sqlCompactConnection, IDbConnection sqlExpressConnection, string tableName)
        {
            // This match ignores case, while the TablesToExclude filter in Verify does not.
            bool isExcludedTable = TablesToExcludeFromPrimaryKeyCheck.Any(tableToExclude => string.Equals(tableToExclude, tableName, StringComparison.InvariantCultureIgnoreCase));
            if (isExcludedTable)
            {
                return;
            }

            HashSet<Guid> ceKeys = sqlCompactConnection.GetPrimaryKeys(tableName);
            HashSet<Guid> sqlExpressKeys = sqlExpressConnection.GetPrimaryKeys(tableName);

            // check for missing keys from SQL Express
            IEnumerable<Guid> missingKeys = ceKeys.Except(sqlExpressKeys);
            if (missingKeys.Any())
            {
                throw new DatabaseMigrationVerifierExeception("A primary key was missing from SQL Express. Table: " + tableName);
            }

            // check for extra keys in SQL Express
            IEnumerable<Guid> extraKeys = sqlExpressKeys.Except(ceKeys);
            if (extraKeys.Any())
            {
                throw new DatabaseMigrationVerifierExeception("A primary key was found in SQL Express but not in SQL-CE.  Table: " + tableName);
            }
        }

        /// <summary>
        /// The commands are cast to SqlCeCommand and SqlCommand, so this needs a SQL Server Compact
        /// source and a SqlClient target; any other provider raises InvalidCastException. The same
        /// SELECT ordered by id runs on both sides, so each checked table needs an id column.
        /// </summary>
        private void VerifyTableRows(IDbConnection sqlCompactConnection,
                                     IDbConnection sqlExpressConnection,
                                     string      ceTableName)
        {
            if (TablesToExclude.Contains(ceTableName) || TablesToExcludeFromPrimaryKeyCheck.Contains(ceTableName))
            {
                return;
            }

            Log.DebugFormat("Verifying SQL table rows for SQL table {0}", ceTableName);

            string selectSql = "SELECT * FROM " + ceTableName + " ORDER BY id";

            var ceDataTable        = new DataTable(ceTableName);
            var sqlExpressDataTable = new DataTable(ceTableName);
            
            using (var ceCommand = sqlCompactConnection.CreateCommand())
            {
                ceCommand.CommandText = selectSql;
                using (var cePopulateAdapter = new System.Data.SqlServerCe.SqlCeDataAdapter((System.Data.SqlServerCe.SqlCeCommand)ceCommand))
                {
                    // Fill builds the DataTable's columns from the result, so column order follows
                    // each database's own column order.
                    cePopulateAdapter.Fill(ceDataTable);
                }
            }

            using (var sqlExpressCommand = sqlExpressConnection.CreateCommand())
            {
                sqlExpressCommand.CommandText = selectSql;
                using (var sqlExpressPopulateApater = new System.Data.SqlClient.SqlDataAdapter((System.Data.SqlClient.SqlCommand)sqlExpressCommand))
                {
                    sqlExpressPopulateApater.Fill(sqlExpressDataTable);
                }
            }
            
            Log.DebugFormat("Total rows to verify for table {0} is {1}", ceTableName, ceDataTable.Rows.Count);

            CompareTables(ceDataTable, sqlExpressDataTable, ceTableName);
        }

        /// <summary>
        /// Despite their names, both lists collect columns to drop: byte[] columns, which Equals
        /// compares by reference, plus the uncopied columns of this table. Dropping them from both
        /// sides leaves CompareRows only values that compare by content.
        /// </summary>
        private static void CompareTables(DataTable ceDataTable, DataTable sqlExpressDataTable, string tableName)
        {
            // Remove byte[] columns as can't compare easily
            var ceColumnNames = ceDataTable.Columns.Cast<DataColumn>().Where(column => column.DataType == typeof(byte[]))
                                        .OrderBy(column => column.ColumnName)
                                        .Select(column => column.ColumnName).ToList();

            var sqlExpressColumnNames = sqlExpressDataTable.Columns.Cast<DataColumn>().Where(column => column.DataType == typeof(byte[]))
                .OrderBy(column => column.ColumnName)
                .Select(column => column.ColumnName).ToList();

            List<string> columnsExcludedForTable;
            DatabaseMigration.TableColumnsNotToMigrate.TryGetValue(tableName, out columnsExcludedForTable);
            // Uncopied names are added for both sides; the Contains test below skips any name a
            // table lacks.
            if (columnsExcludedForTable != null && columnsExcludedForTable.Any())
            {
                ceColumnNames.AddRange(columnsExcludedForTable);
                sqlExpressColumnNames.AddRange(columnsExcludedForTable);
            }

            // Remove byte[] columns and any excluded columns from both tables
            foreach (string columnToRemove in ceColumnNames)
            {
                if (ceDataTable.Columns.Contains(columnToRemove))
                {
                    ceDataTable.Columns.Remove(columnToRemove);
                }
            }

            foreach (string columnToRemove in sqlExpressColumnNames)
            {
                if (sqlExpressDataTable.Columns.Contains(columnToRemove))
                {
                    sqlExpressDataTable.Columns.Remove(columnToRemove);
                }
            }

            // Mismatches are gathered first, so every differing row is logged before the single
            // exception.
            bool mismatchedRowDetected = CompareRows(ceDataTable, sqlExpressDataTable, tableName);

            if (mismatchedRowDetected)
            {
                throw new DatabaseMigrationVerifierExeception("Mismatched SQL table row values detected.  See the log file for more information.");
            }
        }

        /// <summary>
        /// Each source row is matched to the target row with the same Guid id by a linear scan, so
        /// the work grows with the square of the row count. SequenceEqual compares ItemArray
        /// position by position with Equals, so both tables must keep their columns in the same
        /// order. For example, [id, 'a', 3] against [id, 'a', 4] is a mismatch, and so is [id, 3,
        /// 'a'] against [id, 'a', 3]. Target rows with no source row are never visited here.
        /// </summary>
        private static bool CompareRows(DataTable ceDataTable, DataTable sqlExpressDataTable, string tableName)
        {
            bool mismatchedRowDetected = false;

            foreach (DataRow ceRow in ceDataTable.Rows)
            {
                // Both id casts need a non-null Guid in every row.
                var id = (Guid)ceRow["id"];
                DataRow sqlExpressRow = sqlExpressDataTable.AsEnumerable().Where(dataRow => (Guid)dataRow["id"] == id).FirstOrDefault();
                if (sqlExpressRow == null)
                {
                    // A missing target row stops verification at once, unlike value mismatches,
                    // which are only logged until the loop ends.
                    throw new DatabaseMigrationVerifierExeception("Column id missing from SQL Express table " + tableName);
                }

                bool currentRowsEqual = ceRow.ItemArray.SequenceEqual(sqlExpressRow.ItemArray);
                if (!currentRowsEqual)
                {
                    mismatchedRowDetected = true;

                    Log.ErrorFormat("Mismatch row detected for table {0}", tableName);
                    Log.ErrorFormat("SQL-CE Columns: {0}", string.Join(", ", ceDataTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray()));
                    Log.ErrorFormat("SQL-CE Row: {0} ", string.Join(", ", ceRow.ItemArray));
                    Log.ErrorFormat("SQL Express Columns: {0}", string.Join(", ", sqlExpressDataTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray()));
                    Log.ErrorFormat("SQL Express Row: {0} ", string.Join(", ", sqlExpressRow.ItemArray));
                }
            }

            return mismatchedRowDetected;
        }
    }
}
