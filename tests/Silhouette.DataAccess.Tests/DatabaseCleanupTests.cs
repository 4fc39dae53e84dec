using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Framework;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class DatabaseCleanupTests
    {
        /// <summary>
        /// The first row gives the column names and the rest the values, all as strings. At least
        /// one row is needed.
        /// </summary>
        private static DataTableReader Rows(params string[][] rows)
        {
            var table = new DataTable();
            foreach (var column in rows[0])
            {
                table.Columns.Add(column, typeof(string));
            }

            for (var i = 1; i < rows.Length; i++)
            {
                table.Rows.Add(rows[i]);
            }

            return table.CreateDataReader();
        }

        [Fact]
        public void ASelfReferencingTableAndAKeyFromTheIgnoredEmailStatisticsStillGiveAnOrder()
        {
            // The first query lists the tables, the second the (referenced, referencing) pairs.
            var readers = new Queue<IDataReader>(new[]
            {
                Rows(new[] { "TABLE_NAME" }, new[] { "Patient" }, new[] { "Wound" }, new[] { "EmailStatistics" }),
                Rows(new[] { "PK", "FK" }, new[] { "Patient", "Wound" }, new[] { "Wound", "Wound" }, new[] { "Patient", "EmailStatistics" })
            });
            // Every command pops the next reader, so the order of the queue has to follow the
            // order of the queries: tables first, then key pairs.
            var connection = Answering<IDbConnection>.Create(new Dictionary<string, Func<object[], object>>
            {
                ["CreateCommand"] = args => Answering<IDbCommand>.Create(new Dictionary<string, Func<object[], object>> { ["ExecuteReader"] = a => readers.Dequeue() })
            });

            // Wound references Patient, so it is deleted first. Its reference to itself must not
            // block the order, and EmailStatistics is left out of the list even though it has a
            // key.
            Assert.Equal(new[] { "Wound", "Patient" }, DatabaseCleanup.SortedListOfTablesForDeleting(connection, false, null));
        }
    }
}
