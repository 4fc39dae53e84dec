/*
 * Exports records into a SQL Server table instead of a file. StartNewDocument drops and recreates
 * the named table from the column list, then loads the new table's empty schema into an in-memory
 * DataTable. WriteRecord buffers rows in that DataTable, and Save bulk-copies them all to the
 * server in one transaction. Calls must run in the order StartNewDocument, then WriteRecord, then
 * Save, and Dispose releases the buffered DataTable.
 */
using log4net;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Silhouette.Common.Export
{
	public sealed class DatabaseExportDocument : IDataExportDocument
	{
		private readonly string connectionString;
		private readonly string tableName;
		private DataTable dataTable;

		public DatabaseExportDocument(string connectionString, string tableName)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			if (tableName == null) throw new ArgumentNullException("tableName");

			this.connectionString = connectionString;
			this.tableName = tableName;
		}

		public string ContentType { get; private set; }

		public string Filename { get; private set; }

		public void Dispose()
		{
			if (dataTable != null)
				dataTable.Dispose();
		}

		public void Save(System.IO.Stream output)
		{
			using (var connection = new SqlConnection(connectionString))
			{
				connection.Open();

				// Running the bulk copy inside the transaction commits all rows together; if
				// WriteToServer throws, Commit is skipped and disposing the transaction rolls it
				// back.
				using (var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					using (var bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, transaction))
					{
						bulkCopy.DestinationTableName = tableName;
						bulkCopy.WriteToServer(dataTable);
					}

					transaction.Commit();
				}
			}
		}

		public void StartNewDocument(string filename, string title, params ColumnDetails[] columns)
		{
			if (columns == null || columns.Length == 0)
				throw new InvalidOperationException("Need some columns to export.");

			Filename = filename;

			PrepareDestinationTable(columns);
		}

		public void WriteRecord(params object[] data)
		{
			// Values match DataTable columns by position, so they must follow the order of the
			// columns passed to StartNewDocument.
			dataTable.Rows.Add(data);
		}

		private static string EscapeIdentifier(string name)
		{
			// Doubling closing brackets lets the name sit inside [ ]; for example a]b is emitted
			// as [a]]b].
			return name == null ? null : name.Replace("]", "]]");
		}

		private static string GetTypeString(ColumnDetails column)
		{
			switch (column.DataType)
			{
				case ColumnDataType.Text:
					// Length int.MaxValue selects nvarchar(max); any other length is written as
					// given, so 50 gives [nvarchar](50).
					if (column.Length == int.MaxValue)
						return "[nvarchar](max)";
					return string.Format("[nvarchar]({0})", column.Length);
				case ColumnDataType.Date:
					return "[date]";
				case ColumnDataType.DateTime:
					return "[datetime]";
				case ColumnDataType.Number:
					return "[float]";
				case ColumnDataType.Percentage:
					return "[float]";
				case ColumnDataType.Guid:
					return "[uniqueidentifier]";
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private string GenerateCreatetableString(IEnumerable<ColumnDetails> columns)
		{
			var sb = new StringBuilder();

			// OBJECT_ID takes the name as a string literal, so single quotes are doubled there,
			// while the bracketed identifier goes through EscapeIdentifier; type 'U' limits the
			// check to user tables.
			sb.AppendFormat("IF OBJECT_ID('{0}', 'U') IS NOT NULL DROP TABLE [{1}]", tableName.Replace("'", "''"), EscapeIdentifier(tableName));
			sb.AppendLine();

			sb.AppendFormat("create table [{0}] (", EscapeIdentifier(tableName));

			var first = true;

			foreach (var column in columns)
			{
				// A comma comes before every column except the first, giving for example create
				// table [T] ( [A] [float] null, [B] [date] null).
				if (!first)
					sb.Append(",");

				var type = GetTypeString(column);

				sb.AppendLine();
				sb.AppendFormat("[{0}] {1} null", EscapeIdentifier(column.Title), type);

				first = false;
			}

			sb.AppendLine(")");

			return sb.ToString();
		}

		private void PrepareDestinationTable(IEnumerable<ColumnDetails> columns)
		{
			using (var connection = new SqlConnection(connectionString))
			{
				var createTableSql = GenerateCreatetableString(columns);

				connection.Open();

				using (var cmd = new SqlCommand(createTableSql, connection))
				{
					cmd.ExecuteNonQuery();
				}

				// Filling from top 1 and then clearing the rows leaves a DataTable whose columns
				// and types match the new table, ready for WriteRecord and SqlBulkCopy.
				var dataTableSql = string.Format("select top 1 * from [{0}]", EscapeIdentifier(tableName));

				using (var cmd = new SqlCommand(dataTableSql, connection))
				using (var adapter = new SqlDataAdapter(cmd))
				{
					dataTable = new DataTable();

					adapter.Fill(dataTable);

					dataTable.Rows.Clear();
				}
			}
		}
	}
}
