/*
 * Maps rows of the ReportTemplate table to and from ReportTemplate_rowdata, on top of a
 * DataAccessBase that receives the table name, alias, column list and row reader overridden here.
 * SelectByName builds its query from GetStandardSelect and hands the single result to
 * ReportTemplate.Load. insert and update both stamp serverChangeDate from the shared clock before
 * sending parameterised SQL. ReadRows finds columns by name, so any query whose result carries
 * these six columns can feed it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
	internal abstract class ReportTemplate_dataAccess : DataAccessBase<ReportTemplate_rowdata>
	{
		/// <summary>
		/// Source of every serverChangeDate stamp; the constructor sets it once and it is never
		/// null afterwards.
		/// </summary>
		readonly IClock clock;

		#region Select

		protected override string GetGeneralOrderByString()
		{
		   return " order by name ";
		}

		public ReportTemplate SelectByName(string name)
		{
		    // The name test goes in as a parameter, and the ordering by name is appended after the
		    // standard select and its condition.
		    string sqlCommand = GetStandardSelect(false, "name = @name ") + GetGeneralOrderByString();
		    using (var cmd = GetCommand(sqlCommand))
		    {
		        cmd.AddParameterWithValue("@name", DbType.String, name);
		        return ReportTemplate.Load(doSelectOneQuery(cmd));
		    }
		}

		#endregion

		public ReportTemplate_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// A null argument falls back to NodaTime's system clock, while passing an IClock lets
			// callers control the timestamps that insert and update write.
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(ReportTemplate_rowdata row)
		{
		    // The stamp is assigned to the row before the command runs, so the caller's object
		    // holds the same truncated time that is sent to the database.
		    row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is not among the inserted columns; only update writes it.
			string sqlCommand = "insert [ReportTemplate] (id, [name], [creationDate], [serverChangeDate], [isDeleted]) values(@id, @name, @creationDate, @serverChangeDate, @isDeleted)";
			using (var cmd = GetCommand(sqlCommand))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				cmd.AddParameterWithValue("@creationDate", DbType.DateTime, nullForNothing(row.creationDate));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}
		
		public void update(ReportTemplate_rowdata row)
		{
		    row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sqlCommand = "update [ReportTemplate] set [name] = @name, [creationDate] = @creationDate, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
							 " where id = @id";
			using (var cmd = GetCommand(sqlCommand))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				cmd.AddParameterWithValue("@creationDate", DbType.DateTime, nullForNothing(row.creationDate));
				// Any state other than 2 is written as 1: 0 becomes 1, 2 stays 2, 5 becomes 1.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

    	protected override List<ReportTemplate_rowdata> ReadRows(IDataReader reader)
		{
			List<ReportTemplate_rowdata> resultList = new List<ReportTemplate_rowdata>();
			// Ordinals are resolved once, by name, before the loop, so the column order of the
			// query does not matter; a missing column makes GetOrdinal throw before any row is
			// read.
			int c_id = reader.GetOrdinal("id");
			int c_name = reader.GetOrdinal("name");
			int c_creationDate = reader.GetOrdinal("creationDate");
			int c_modSyncState = reader.GetOrdinal("modSyncState");
			int c_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int c_isDeleted = reader.GetOrdinal("isDeleted");

			var expandableColMap = new List<Tuple<string, int>>();

			while(reader.Read())
			{
				Guid id = reader.GetGuid(c_id);
				int modSyncState = reader.GetInt32(c_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(c_serverChangeDate).ToInstantFromUtc();
				bool isDeleted = reader.GetBoolean(c_isDeleted);
				
				var rd = new ReportTemplate_rowdata(id, modSyncState, serverChangeDate) {
					name = reader.GetString(c_name),
					creationDate = reader.GetDateTimeUtc(c_creationDate),
					isDeleted = reader.GetBoolean(c_isDeleted),
				};
				
				resultList.Add(rd);
			}

			// With no rows the result is an empty list, not null.
			return resultList;
		}

		protected override string tableName
		{
			get { return "[ReportTemplate]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[rt]"; }
		}

		protected override string standardColumns
		{
			// Every column carries the [rt] alias from tableNameAlias, so the two must change
			// together; these six names are the ones ReadRows looks up.
			get { return " [rt].[id], [rt].[name], [rt].[creationDate], [rt].[modSyncState], [rt].[serverChangeDate], [rt].[isDeleted] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
