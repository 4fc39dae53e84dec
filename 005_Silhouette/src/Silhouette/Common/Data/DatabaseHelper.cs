/*
 * Reads the schema version stored in a table named Version on an already-open connection, which is
 * never opened here. When the table is missing, or present but empty, the result is 0.0.
 * GetCurrentSchemaVersion first calls DoesVersionTableExist on the same connection and only then
 * queries the table.
 */
using System;
using System.Data;

namespace Silhouette.Common.Data
{
	public static class DatabaseHelper
	{
		public static Version GetCurrentSchemaVersion(IDbConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException("connection");

			// defaults to 0.0 (or not set - tables don't exist)
			var version = new Version(0, 0);

			// Checking first keeps a fresh database without the table from making the SELECT below
			// fail.
			var versionTableExists = DoesVersionTableExist(connection);

			if (versionTableExists)
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "SELECT TOP (1) SchemaVersion, MinorVersion FROM Version";

					using (var reader = command.ExecuteReader())
					{
						// Major comes from SchemaVersion and minor from MinorVersion, so a row of
						// 2 and 5 gives version 2.5.
						if (reader.Read())
						{
							var major = reader.GetInt32(0);
							var minor = reader.GetInt32(1);

							version = new Version(major, minor);
						}
					}
				}
			}

			return version;
		}

		public static bool DoesVersionTableExist(IDbConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException("connection");

			using (var command = connection.CreateCommand())
			{
				// SQL Server returns COUNT as an int, which matches the unboxing cast below; any
				// count above zero counts as present.
				command.CommandText = "SELECT COUNT(TABLE_NAME) FROM information_schema.tables WHERE TABLE_NAME = 'Version'";

				var result = (int)command.ExecuteScalar();

				return result > 0;
			}
		}
	}
}
