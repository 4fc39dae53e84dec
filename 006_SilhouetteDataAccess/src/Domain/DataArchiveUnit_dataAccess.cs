/*
 * Stores and loads DataArchiveUnit rows, each linking a dataArchiveFk to a unitFk, using the
 * DataAccessBase helpers. insert and update stamp serverChangeDate from the clock, bind every
 * field as a typed parameter and run the statement with DoQuery. ReadRows turns query results back
 * into rowdata objects by looking up the columns listed in standardColumns. No modSyncState is
 * written or read for this table, so the rowdata constructor takes only id and serverChangeDate.
 */
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.Licensing;
using System;
using System.Collections.Generic;
using System.Data;

namespace Silhouette.DataAccess.Domain
{
	abstract class DataArchiveUnit_dataAccess : DataAccessBase<DataArchiveUnit_rowdata>
	{
		/// <summary>
		/// Source of serverChangeDate for each insert and update, falling back to the system clock
		/// when none is injected.
		/// </summary>
		private readonly NodaTime.IClock clock;

		public DataArchiveUnit_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

		public void insert(DataArchiveUnit_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			const string statement = "insert [DataArchiveUnit] (id, [dataArchiveFk], [unitFk], [isDeleted], [serverChangeDate]) values(@id, @dataArchiveFk, @unitFk, @isDeleted, @serverChangeDate)";
			using (var cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@dataArchiveFk", DbType.Guid, nullForNothing(row.dataArchiveFk));
				cmd.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(cmd);
			}
		}

		public void update(DataArchiveUnit_rowdata row)
		{
			// The stamp is applied before the update runs and replaces any serverChangeDate the
			// caller set on the row.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Every mapped column except id is overwritten, so a field left unset on the row is
			// stored as whatever nullForNothing makes of it.
			const string statement = "update [DataArchiveUnit] set [dataArchiveFk] = @dataArchiveFk, [unitFk] = @unitFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate  where id = @id";
			using (var cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@dataArchiveFk", DbType.Guid, nullForNothing(row.dataArchiveFk));
				cmd.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(cmd);
				
			}
		}

		protected override List<DataArchiveUnit_rowdata> ReadRows(IDataReader reader)
		{
			var answers = new List<DataArchiveUnit_rowdata>();
			// Looked up once, before reading. Each name must be present in the select, or
			// GetOrdinal fails.
			int idOrdinal = reader.GetOrdinal("id");
			int dataArchiveFkOrdinal = reader.GetOrdinal("dataArchiveFk");
			int unitFkOrdinal = reader.GetOrdinal("unitFk");
			int isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			var nullOrdinals = new List<Tuple<string, int>>(){
};
			while (reader.Read())
			{
				var id = reader.GetGuid(idOrdinal);
				var serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();
				var isDeleted = reader.GetBoolean(isDeletedOrdinal);

				var answer = new DataArchiveUnit_rowdata(id, serverChangeDate)
				{
					dataArchiveFk = reader.GetGuid(dataArchiveFkOrdinal),
					unitFk = reader.GetGuid(unitFkOrdinal),
					isDeleted = reader.GetBoolean(isDeletedOrdinal),
				};
				answers.Add(answer);

			}
			return answers;
		}

		protected override string tableName
		{
			get { return "[DataArchiveUnit]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[dau]"; }
		}

		protected override string standardColumns
		{
			// The leading and trailing spaces keep this list from running into the surrounding SQL
			// when concatenated. ReadRows finds columns by name, so order doesn't matter, but
			// every name it asks for must appear here.
			get { return " [dau].[id], [dau].[dataArchiveFk], [dau].[unitFk], [dau].[isDeleted], [dau].[serverChangeDate] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
