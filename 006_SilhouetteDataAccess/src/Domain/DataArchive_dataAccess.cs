/*
 * Persists DataArchive records and reads them back newest first. Each record holds a status, name,
 * output file path, hangFireJobId, creator and creation time. insert and update stamp
 * serverChangeDate from the clock, bind each field as a typed parameter and run the statement
 * through DoQuery. ReadRows rebuilds rowdata objects from the columns named in standardColumns.
 * GetGeneralOrderByString overrides the sort with creation time, newest first.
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
	abstract class DataArchive_dataAccess : DataAccessBase<DataArchive_rowdata>
	{
		/// <summary>
		/// Source of serverChangeDate for each insert and update, defaulting to the system clock.
		/// </summary>
		private readonly NodaTime.IClock clock;

		/// <summary>
		/// With tableNameAlias "[da]" this yields " ORDER BY [da].createdDateTime DESC", so the
		/// most recently created archive comes first. The leading space stops it from fusing with
		/// the SQL before it.
		/// </summary>
		protected override string GetGeneralOrderByString()
		{
			return " ORDER BY " + tableNameAlias + ".createdDateTime DESC";
		}
		
		public DataArchive_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

		public void insert(DataArchive_rowdata row)
		{
			// The row object is stamped before DoQuery runs, so the caller sees the new
			// serverChangeDate even if the insert fails.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			const string statement = "insert [DataArchive] (id, [status], [name], [outputFilePath], [hangFireJobId], [createdDateTime], [createdStaffUserFk], [isDeleted], [serverChangeDate]) values(@id, @status, @name, @outputFilePath, @hangFireJobId, @createdDateTime, @createdStaffUserFk, @isDeleted, @serverChangeDate)";
			using (var cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
				cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				cmd.AddParameterWithValue("@outputFilePath", DbType.String, nullForNothing(row.outputFilePath));
				cmd.AddParameterWithValue("@hangFireJobId", DbType.String, nullForNothing(row.hangFireJobId));
				// createdDateTime is bound as the row holds it. Only serverChangeDate is set from
				// the clock.
				cmd.AddParameterWithValue("@createdDateTime", DbType.DateTime, nullForNothing(row.createdDateTime));
				cmd.AddParameterWithValue("@createdStaffUserFk", DbType.Guid, nullForNothing(row.createdStaffUserFk));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(cmd);
			}
		}

		public void update(DataArchive_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// The update also rewrites createdDateTime and createdStaffUserFk. The row passed in
			// must still hold the original values, or they are replaced.
			const string statement = "update [DataArchive] set [status] = @status, [name] = @name, [outputFilePath] = @outputFilePath, [hangFireJobId] = @hangFireJobId, [createdDateTime] = @createdDateTime, [createdStaffUserFk] = @createdStaffUserFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate  where id = @id";
			using (var cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
				cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				cmd.AddParameterWithValue("@outputFilePath", DbType.String, nullForNothing(row.outputFilePath));
				cmd.AddParameterWithValue("@hangFireJobId", DbType.String, nullForNothing(row.hangFireJobId));
				cmd.AddParameterWithValue("@createdDateTime", DbType.DateTime, nullForNothing(row.createdDateTime));
				cmd.AddParameterWithValue("@createdStaffUserFk", DbType.Guid, nullForNothing(row.createdStaffUserFk));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(cmd);
				
			}
		}

		protected override List<DataArchive_rowdata> ReadRows(IDataReader reader)
		{
			var answers = new List<DataArchive_rowdata>();
			// Ordinals are resolved once for the whole result set. A column missing from the
			// select makes GetOrdinal fail here.
			int idOrdinal = reader.GetOrdinal("id");
			int statusOrdinal = reader.GetOrdinal("status");
			int nameOrdinal = reader.GetOrdinal("name");
			int outputFilePathOrdinal = reader.GetOrdinal("outputFilePath");
			int hangFireJobIdOrdinal = reader.GetOrdinal("hangFireJobId");
			int createdDateTimeOrdinal = reader.GetOrdinal("createdDateTime");
			int createdStaffUserFkOrdinal = reader.GetOrdinal("createdStaffUserFk");
			int isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			var nullOrdinals = new List<Tuple<string, int>>(){
};
			while (reader.Read())
			{
				var id = reader.GetGuid(idOrdinal);
				// Stored through NodaTime's ToDateTimeUtc on write, so the value is read back as
				// UTC to rebuild the same instant.
				var serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();
				var isDeleted = reader.GetBoolean(isDeletedOrdinal);

				var answer = new DataArchive_rowdata(id, serverChangeDate)
				{
					status = reader.GetInt32(statusOrdinal),
					name = reader.GetString(nameOrdinal),
					outputFilePath = reader.GetString(outputFilePathOrdinal),
					hangFireJobId = reader.IsDBNull(hangFireJobIdOrdinal) ? null : reader.GetString(hangFireJobIdOrdinal),
					createdDateTime = reader.GetDateTimeUtc(createdDateTimeOrdinal),
					createdStaffUserFk = reader.GetGuid(createdStaffUserFkOrdinal),
					isDeleted = reader.GetBoolean(isDeletedOrdinal),
				};
				answers.Add(answer);

			}
			return answers;
		}

		protected override string tableName
		{
			get { return "[DataArchive]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[da]"; }
		}

		protected override string standardColumns
		{
			// Qualified with the "[da]" alias, and padded with spaces so it can be spliced into a
			// select. It must list every name ReadRows looks up.
			get { return " [da].[id], [da].[status], [da].[name], [da].[outputFilePath], [da].[hangFireJobId], [da].[createdDateTime], [da].[createdStaffUserFk], [da].[isDeleted], [da].[serverChangeDate] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
