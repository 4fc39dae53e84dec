/*
 * Maps rows of the LookupType table to LookupType_rowdata objects. Selects come from the base
 * class using the table name, alias and column list given at the end, and results are sorted by
 * name. ReadRows converts the results into rows. insert and update stamp serverChangeDate from the
 * injected clock before binding every column. Rows are soft-deleted through the isDeleted column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using NodaTime;
// ReSharper disable CheckNamespace
// ReSharper disable RedundantUsingDirective

namespace Silhouette.DataAccess.Domain
{
	internal abstract class LookupType_dataAccess : DataAccessBase<LookupType_rowdata>
	{
		
		/// <summary>
		/// Supplies the serverChangeDate stamp; the system clock is used when none is given.
		/// </summary>
		private readonly IClock clock;

		protected override string GetGeneralOrderByString()
		{
			// Results are sorted alphabetically by name.
			return " ORDER BY name ASC ";
		}

		public LookupType_dataAccess(IDataAccess dataAccess, IClock? clock = null) : base(dataAccess)
		{
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

		/// <summary>
		/// Persist new row
		/// </summary>
		public void insert(LookupType_rowdata row)
		{
			// Written back onto the caller's row before the insert runs, so the row holds the
			// stored stamp.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			
			const string sql = "insert [LookupType] (id, [name], [description], [lookupItemCount], [lastUpdated], [lastUpdatedByStaffUserFk], [isDeleted], [serverChangeDate]) values(@id, @name, @description, @lookupItemCount, @lastUpdated, @lastUpdatedByStaffUserFk, @isDeleted, @serverChangeDate)";
			
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@lookupItemCount", DbType.Int32, nullForNothing(row.lookupItemCount));
				command.AddParameterWithValue("@lastUpdated", DbType.DateTime, nullForNothing(row.lastUpdated));
				command.AddParameterWithValue("@lastUpdatedByStaffUserFk", DbType.Guid, nullForNothing(row.lastUpdatedByStaffUserFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
		}

		/// <summary>
		/// Update existing row
		/// </summary>
		public void update(LookupType_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			
			// Every column but id is overwritten, including isDeleted and modSyncState; id only
			// picks the row.
			const string sql = "update [LookupType] set [name] = @name, [description] = @description, [lookupItemCount] = @lookupItemCount, [lastUpdated] = @lastUpdated, [lastUpdatedByStaffUserFk] = @lastUpdatedByStaffUserFk, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";
			
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@lookupItemCount", DbType.Int32, nullForNothing(row.lookupItemCount));
				command.AddParameterWithValue("@lastUpdated", DbType.DateTime, nullForNothing(row.lastUpdated));
				command.AddParameterWithValue("@lastUpdatedByStaffUserFk", DbType.Guid, nullForNothing(row.lastUpdatedByStaffUserFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// 2 is kept, and any other value, such as 0 or 5, is written as 1.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
		}




		/// <summary>
		/// Read LookupType_rowdata list from a query
		/// </summary>
		protected override List<LookupType_rowdata> ReadRows(IDataReader reader)
		{
            var results = new List<LookupType_rowdata>();
			// Resolved once before the loop. GetOrdinal fails if the select omits any of these
			// nine columns.
			var idOrdinal = reader.GetOrdinal("id");
			var nameOrdinal = reader.GetOrdinal("name");
			var descriptionOrdinal = reader.GetOrdinal("description");
			var lookupItemCountOrdinal = reader.GetOrdinal("lookupItemCount");
			var lastUpdatedOrdinal = reader.GetOrdinal("lastUpdated");
			var lastUpdatedByStaffUserFkOrdinal = reader.GetOrdinal("lastUpdatedByStaffUserFk");
			var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
			var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");


			while (reader.Read())
			{
			    var idVar = reader.GetGuid(idOrdinal);
			    // id, modSyncState and serverChangeDate go to the constructor; serverChangeDate is
			    // read as UTC to match the ToDateTimeUtc write.
			    var modSyncStateVar = reader.GetInt32(modSyncStateOrdinal);
			    var serverChangeDateVar = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

				var row = new LookupType_rowdata(idVar, modSyncStateVar, serverChangeDateVar);
				
				// name is read without a null check and must hold a value. description may be NULL
				// and maps to null.
				row.name = reader.GetString(nameOrdinal);
				if (reader.IsDBNull(descriptionOrdinal))
				{
					row.description = null;
				}
				else
				{
					row.description = reader.GetString(descriptionOrdinal);
				}
				// lookupItemCount is read directly, so a NULL there makes GetInt32 throw.
				row.lookupItemCount = reader.GetInt32(lookupItemCountOrdinal);
				if (reader.IsDBNull(lastUpdatedOrdinal))
				{
					row.lastUpdated = null;
				}
				else
				{
					row.lastUpdated = reader.GetDateTimeUtc(lastUpdatedOrdinal);
				}
				// lastUpdated and lastUpdatedByStaffUserFk are both optional and become null when
				// the column is NULL.
				if (reader.IsDBNull(lastUpdatedByStaffUserFkOrdinal))
				{
					row.lastUpdatedByStaffUserFk = null;
				}
				else
				{
					row.lastUpdatedByStaffUserFk = reader.GetGuid(lastUpdatedByStaffUserFkOrdinal);
				}
				// isDeleted is returned as stored, so callers can see rows marked deleted when the
				// select includes them.
				row.isDeleted = reader.GetBoolean(isDeletedOrdinal);


				results.Add(row);
			}

			return results;
		}


		protected override string tableName => "[LookupType]";
		protected override string tableNameAlias => "[lt]";
		/// <summary>
		/// Lists every column ReadRows looks up, under the [lt] alias; both must change together.
		/// </summary>
		protected override string standardColumns => " [lt].[id], [lt].[name], [lt].[description], [lt].[lookupItemCount], [lt].[lastUpdated], [lt].[lastUpdatedByStaffUserFk], [lt].[isDeleted], [lt].[modSyncState], [lt].[serverChangeDate] ";
		/// <summary>
		/// True, matching the isDeleted column this table carries.
		/// </summary>
		protected override bool isSoftDelete => true;
	}
}
