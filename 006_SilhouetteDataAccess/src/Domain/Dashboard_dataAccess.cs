/*
 * Maps rows of the Dashboard table to Dashboard_rowdata objects and back, using the DataAccessBase
 * helpers. insert and update first stamp serverChangeDate from the clock. They then bind each
 * field as a typed parameter to a fixed SQL statement and run it through DoQuery. ReadRows
 * rebuilds the objects by column name, so it depends on standardColumns naming every column it
 * looks up.
 */
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.Licensing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Silhouette.DataAccess.Domain
{
	abstract class Dashboard_dataAccess : DataAccessBase<Dashboard_rowdata>
	{
		/// <summary>
		/// Supplies serverChangeDate on each insert and update, and defaults to the system clock
		/// when none is passed. A test can inject a fixed clock to make the stamped value
		/// predictable.
		/// </summary>
		private readonly NodaTime.IClock clock;

		public Dashboard_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

		public void insert(Dashboard_rowdata row)
		{
			// The caller's row object is changed here, before the statement runs, so it carries
			// the new stamp even if DoQuery then fails.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is not in this column list, so a new row's value comes from the
			// database rather than from the row object.
			const string statement = "insert [Dashboard] (id, [name], [template], [serverChangeDate], [isDeleted]) values(@id, @name, @template, @serverChangeDate, @isDeleted)";
			using (var cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				cmd.AddParameterWithValue("@template", DbType.String, nullForNothing(row.template));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

		public void update(Dashboard_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			const string statement = "update [Dashboard] set [name] = @name, [template] = @template, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			using (var cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				cmd.AddParameterWithValue("@template", DbType.String, nullForNothing(row.template));
				// A row whose state is New is written as New, and any other value is written as
				// Changed. After an update the column therefore holds one of those two states.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
				
			}
		}

		protected override List<Dashboard_rowdata> ReadRows(IDataReader reader)
		{
			var answers = new List<Dashboard_rowdata>();
			// Ordinals are resolved once, before the loop. GetOrdinal fails if the select leaves
			// out any of these columns.
			int idOrdinal = reader.GetOrdinal("id");
			int nameOrdinal = reader.GetOrdinal("name");
			int templateOrdinal = reader.GetOrdinal("template");
			int modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
			int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			int isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			var nullOrdinals = new List<Tuple<string, int>>(){
};
			while (reader.Read())
			{
				var id = reader.GetGuid(idOrdinal);
				var modSyncState = reader.GetInt32(modSyncStateOrdinal);
				// The value is written through NodaTime's ToDateTimeUtc and read back as UTC, so
				// the same instant comes back.
				var serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();
				var isDeleted = reader.GetBoolean(isDeletedOrdinal);

				var answer = new Dashboard_rowdata(id, modSyncState, serverChangeDate)
				{
					name = reader.GetString(nameOrdinal),
					template = reader.GetString(templateOrdinal),
					isDeleted = reader.GetBoolean(isDeletedOrdinal),
				};
				answers.Add(answer);

			}
			return answers;
		}

		protected override string tableName
		{
			get { return "[Dashboard]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[d]"; }
		}

		protected override string standardColumns
		{
			get { return " [d].[id], [d].[name], [d].[template], [d].[modSyncState], [d].[serverChangeDate], [d].[isDeleted] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
