/*
 * Empties the dbo base tables of a SQL Server database, skipping Version, EmailStatistics and
 * optionally AuditLogControl, in an order that respects foreign keys.
 * CreateListOfTablesForDeletingData reads the table names and foreign-key pairs from
 * information_schema and records for each table the tables it references. It then hands that graph
 * to TopologicalSorter, whose result puts referencing tables before the tables they reference.
 * DeleteAllData walks that order with one DELETE per table, toggling indexes around selected
 * tables, and returns the names in the order used so a caller can reverse it to reinsert
 * referenced tables first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using log4net;
using Silhouette.Common.Util;

namespace Silhouette.DataAccess.Framework
{
    public class DatabaseCleanup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseCleanup));

        /// <summary>
        /// Keyed by a referenced table name, with the value naming a referencing table; a
        /// foreign-key row matching such a pair is left out of the dependency graph. The key lookup
        /// and the value comparison both ignore case.
        /// </summary>
        private static readonly Dictionary<string, string> ForeignKeysToIgnore = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the table names in deletion order, referencing tables first; DatabaseMigration
        /// reverses this list to get its copy order. AuditLogControl is kept only when
        /// ignoreAuditLogControl is true; with the default false it is emptied like any other
        /// table. Each command created here joins the caller's transaction when one is given.
        /// </summary>
        public static string[] DeleteAllData(IDbConnection connection, bool ignoreAuditLogControl = false, IDbTransaction transaction = null, bool disableIndexes = true)
        {
            Log.InfoFormat("Deleting all data from database '{0}'", connection.Database);

            // The whole order is fixed before any DELETE runs, so a foreign-key cycle between two
            // different tables makes the sort throw here, before any row is removed.
            Table[] tables = CreateListOfTablesForDeletingData(connection, ignoreAuditLogControl, transaction);
            // One helper instance is reused for every table whose indexes are toggled.
            var tableIndexHelper = new TableIndexHelper(connection);
            foreach (Table table in tables)
            {
                if (ignoreAuditLogControl && string.Equals(table.Name, AuditLogControlTableName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                bool shouldDisableIndexesForCurrentTable = disableIndexes && DisableIndexesForTable(table.Name);
                
                using (new StopwatchWrapper("Deleting data from table " + table.Name, Log, true))
                {
                    if (shouldDisableIndexesForCurrentTable)
                    {
                        // Indexes are disabled just before this table's DELETE and re-enabled
                        // right after it, so at most one table at a time has them disabled.
                        tableIndexHelper.DisableIndexes(table.Name);
                    }

                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // Attaching the caller's transaction makes the delete part of it, so a
                        // rollback by the caller brings the rows back.
                        if (transaction != null)
                        {
                            command.Transaction = transaction;
                        }

                        // Brackets are needed because some names, such as Order in
                        // DisableIndexesForTable's list, are SQL keywords.
                        command.CommandText = "DELETE FROM [" + table.Name + "]";
                        command.ExecuteNonQuery();
                    }

                    if (shouldDisableIndexesForCurrentTable)
                    {
                        tableIndexHelper.EnableIndexes(table.Name);
                    }
                }
            }

            // For tables A referencing B the result is [A, B], the same order the deletes ran in.
            return tables.Select(table => table.Name).ToArray();
        }

        /// <summary>
        /// A C# switch on a string compares ordinally and case-sensitively, so a table reported
        /// with different casing keeps its indexes enabled.
        /// </summary>
        private static bool DisableIndexesForTable(string name)
        {
            switch (name)
            {
                case "AuditLog":
                case "Encounter":
                case "EncounterAttribute":
                case "ImageCapture":
                case "Series":
                case "Order":
                case "Wound":
                case "OrderAttribute":
                case "WoundAttribute":
                case "Outline":
                case "Patient":
                case "PatientAttribute":
                case "PatientNote":
                case "WoundState":
                case "LookupItem":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Gives the same ordering as DeleteAllData without deleting anything.
        /// </summary>
        public static string[] SortedListOfTablesForDeleting(IDbConnection connection, bool ignoreAuditLogControl, IDbTransaction transaction)
        {
            return CreateListOfTablesForDeletingData(connection, ignoreAuditLogControl, transaction).Select(t => t.Name).ToArray();
        }

        private const string AuditLogControlTableName = "AuditLogControl";

        /// <summary>
        /// Builds the deletion order in three passes: read the table names, read the foreign-key
        /// pairs into each Table's DependsUpon list, then sort topologically. Version and
        /// EmailStatistics never appear in the result.
        /// </summary>
        private static Table[] CreateListOfTablesForDeletingData(IDbConnection connection, bool ignoreAuditLogControl, IDbTransaction transaction)
        {
            var tables = new Dictionary<string, Table>();
            var tablesToBeIgnored = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Version", "EmailStatistics" };
            using (IDbCommand command = connection.CreateCommand())
            {
                if (transaction != null)
                {
                    command.Transaction = transaction;
                }

                // Only base tables in the dbo schema are listed, so views and other schemas are
                // never deleted from.
                command.CommandText = "SELECT TABLE_NAME FROM information_schema.tables WHERE TABLE_TYPE = 'BASE TABLE' AND TABLE_SCHEMA = 'dbo'";

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string tableName = reader.GetString(0);
                        if (!tablesToBeIgnored.Contains(tableName))
                        {
                            if (ignoreAuditLogControl && string.Equals(tableName, AuditLogControlTableName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }

                            var table = new Table(tableName);
                            // The key is the exact spelling the catalog returns, and the
                            // foreign-key pass looks tables up by that same spelling.
                            tables.Add(tableName, table);
                        }
                    }
                }
            }

            using (IDbCommand command = connection.CreateCommand())
            {
                if (transaction != null)
                {
                    command.Transaction = transaction;
                }

                // Column 0 is the referenced table, reached through the unique constraint, and
                // column 1 is the referencing table. A composite key returns several rows for the
                // same pair.
                command.CommandText = @"SELECT PK.TABLE_NAME, FK.TABLE_NAME
                            FROM Information_Schema.REFERENTIAL_CONSTRAINTS C
                            JOIN Information_Schema.KEY_COLUMN_USAGE PK ON PK.CONSTRAINT_NAME = C.UNIQUE_CONSTRAINT_NAME
                            JOIN Information_Schema.KEY_COLUMN_USAGE FK ON FK.CONSTRAINT_NAME = C.CONSTRAINT_NAME
                            WHERE PK.TABLE_SCHEMA = 'dbo' AND FK.TABLE_SCHEMA ='dbo'";

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Despite its name, this holds the referenced table; the referencing table
                        // is column 1 and becomes table below.
                        string dependantTableName = reader.GetString(0);
                        // Rows whose referencing table was filtered out, for example
                        // EmailStatistics, or AuditLogControl when ignoreAuditLogControl is set,
                        // are skipped.
                        Table table;
                        if (!tables.TryGetValue(reader.GetString(1), out table))
                        {
                            continue;
                        }
                        string foreignKeyToRemoveIfEqualTo;
                        if (ForeignKeysToIgnore.TryGetValue(dependantTableName, out foreignKeyToRemoveIfEqualTo))
                        {
                            //specific foreign key found.  Ignore if that is what we are testing for.
                            if (string.Equals(table.Name, foreignKeyToRemoveIfEqualTo, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                        }

                        // With AuditLogControl kept, AuditLog's reference to it is dropped,
                        // because AuditLogControl is not in the graph and is not deleted.
                        if (ignoreAuditLogControl && string.Equals(dependantTableName, AuditLogControlTableName, StringComparison.InvariantCultureIgnoreCase) &&
                            string.Equals(table.Name, "AuditLog", StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                        // Composite keys produce one row per column, so the duplicate check keeps
                        // each dependency to a single entry. A table referencing itself is emptied
                        // by its own single DELETE, so that edge is not recorded.
                        if (!string.Equals(table.Name, dependantTableName, StringComparison.OrdinalIgnoreCase) &&
                            !table.DependsUpon.Contains(dependantTableName))
                        {
                            table.DependsUpon.Add(dependantTableName);
                        }
                    }
                }
            }

            // Now do a topological sort on the tables to make sure that when deleting then all foriegn keys will be deleted first.
            var sorter = new TopologicalSorter(tables.Count);
            // Array positions serve as the sorter's vertex ids, so tableArray[i] and vertex i are
            // the same table.
            Table[] tableArray = tables.Values.ToArray();
            for (var i = 0; i < tableArray.Length; i++)
            {
                sorter.AddVertex(i);

                foreach (string name in tableArray[i].DependsUpon)
                {
                    // Finds the position of the referenced table by exact, case-sensitive name;
                    // the edge i -> dependentIndex means table i must be emptied before that
                    // table.
                    var dependents = tableArray.Select((value, index) => new { value, index }).Where(pair => pair.value.Name == name).ToList();
                    int dependentIndex = dependents.Select(pair => pair.index).FirstOrDefault();
                    sorter.AddEdge(i, dependentIndex);
                }
            }

            // Sort fills its result from the back, so tables that reference no remaining table
            // land at the end and referencing tables come first.
            int[] sortedVertices = sorter.Sort();

            return sortedVertices.Select(i => tableArray[i]).ToArray();
        }

        /// <summary>
        /// A table name plus the names of the tables it references through foreign keys, with no
        /// duplicates and no self-reference.
        /// </summary>
        private class Table
        {
            public Table(string name)
            {
                Name = name;
                DependsUpon = new List<string>();
            }

            public string Name { get; set; }

            public int Vertex { get; set; }

            public List<string> DependsUpon { get; set; }
        }

        /// <summary>
        /// Adjacency-matrix sort: matrix[r, c] = 1 means the vertex at position r has an edge to
        /// the one at c, and vertices maps each current position to its original id. Sort
        /// repeatedly removes a vertex with no outgoing edge among the remaining ones, compacts the
        /// matrix and writes that vertex at the back of the result.
        /// </summary>
        private class TopologicalSorter
        {
            private readonly int[,] matrix;
            private readonly int[] sortedArray;
            private readonly int[] vertices;
            /// <summary>
            /// Count of vertices still in the matrix; AddVertex raises it and Sort lowers it to
            /// zero, so the graph is used up by one Sort.
            /// </summary>
            private int numVerts;

            /// <summary>
            /// size fixes the capacity; a call to AddVertex beyond size vertices throws
            /// IndexOutOfRangeException.
            /// </summary>
            public TopologicalSorter(int size)
            {
                vertices = new int[size];
                matrix = new int[size, size];
                numVerts = 0;
                for (int row = 0; row < size; row++)
                {
                    for (int col = 0; col < size; col++)
                    {
                        matrix[row, col] = 0;
                    }
                }

                sortedArray = new int[size];
            }

            public void AddEdge(int start, int end)
            {
                // Duplicate edges simply overwrite the cell. A self-reference would set the
                // diagonal and make Sort report a cycle, so the caller adds none.
                matrix[start, end] = 1;
            }

            /// <summary>
            /// Returns the slot used; the caller adds ids 0, 1, 2 and so on in order, so slot and
            /// id coincide.
            /// </summary>
            public int AddVertex(int vertex)
            {
                vertices[numVerts++] = vertex;
                return numVerts - 1;
            }

            /// <summary>
            /// Example with A = 0 referencing B = 1 (edge 0 -&gt; 1): row 1 has no edge, so B goes
            /// to sortedArray[1]. Once B is removed, row 0 has no edge among the one remaining
            /// column, so A goes to sortedArray[0], giving [0, 1].
            /// </summary>
            public int[] Sort()
            {
                while (numVerts > 0)
                {
                    int currentVertex = NoSuccessors();
                    if (currentVertex == -1)
                    {
                        // A cycle means no safe deletion order exists.
                        throw new Exception("Graph has cycles");
                    }

                    // Writing at numVerts - 1 fills the result from the last slot toward the
                    // first.
                    sortedArray[numVerts - 1] = vertices[currentVertex];
                    DeleteVertex(currentVertex);
                }

                return sortedArray;
            }

            /// <summary>
            /// Removes a vertex by shifting later ids, matrix rows and matrix columns down one
            /// place so positions 0 to numVerts - 2 stay dense; removing the last position needs no
            /// shift.
            /// </summary>
            private void DeleteVertex(int delVert)
            {
                if (delVert != numVerts - 1)
                {
                    for (int j = delVert; j < numVerts - 1; j++)
                    {
                        vertices[j] = vertices[j + 1];
                    }

                    for (int row = delVert; row < numVerts - 1; row++)
                    {
                        // Rows move with the old full width (numVerts), so the columns still to be
                        // shifted travel along with them.
                        MoveRowUp(row, numVerts);
                    }

                    for (int col = delVert; col < numVerts - 1; col++)
                    {
                        // Columns shift over only numVerts - 1 rows, because the rows are already
                        // compacted.
                        MoveColLeft(col, numVerts - 1);
                    }
                }

                numVerts--;
            }

            private void MoveColLeft(int col, int length)
            {
                for (int row = 0; row < length; row++)
                {
                    matrix[row, col] = matrix[row, col + 1];
                }
            }

            private void MoveRowUp(int row, int length)
            {
                for (int col = 0; col < length; col++)
                {
                    matrix[row, col] = matrix[row + 1, col];
                }
            }

            /// <summary>
            /// Returns the first position with no 1 among the remaining columns. It returns -1 when
            /// every remaining vertex has an outgoing edge, which in a finite graph means there is
            /// a cycle.
            /// </summary>
            private int NoSuccessors()
            {
                for (int row = 0; row < numVerts; row++)
                {
                    bool isEdge = false;
                    for (int col = 0; col < numVerts; col++)
                    {
                        if (matrix[row, col] > 0)
                        {
                            isEdge = true;
                            break;
                        }
                    }

                    if (!isEdge)
                    {
                        return row;
                    }
                }

                return -1;
            }
        }
    }
}
