/*
 * Writes and reads RoleDashboard rows, each linking a role (roleFk) to a dashboard (dashboardFk).
 * There are no query methods of its own: it supplies insert, update, the row reader and the table
 * metadata as overrides and members of DataAccessBase. Both writes stamp serverChangeDate from the
 * clock held in the single field, and ReadRows maps result columns to row objects by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
	internal abstract class RoleDashboard_dataAccess : DataAccessBase<RoleDashboard_rowdata>
	{
		/// <summary>
		/// Provides the time stamped by insert and update; never null after construction.
		/// </summary>
		readonly IClock clock;

		public RoleDashboard_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// Null means NodaTime's system clock; a supplied IClock fixes the written times.
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(RoleDashboard_rowdata row)
		{
		    // The stamp is set on the row before the command is built, so the caller keeps the
		    // value that was sent.
		    row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is left out of the insert; update is the only write that sets it.
			string sqlCommand = "insert [RoleDashboard] (id, [roleFk], [dashboardFk], [serverChangeDate], [isDeleted]) values(@id, @roleFk, @dashboardFk, @serverChangeDate, @isDeleted)";
			using (var cmd = GetCommand(sqlCommand))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@roleFk", DbType.Guid, nullForNothing(row.roleFk));
				cmd.AddParameterWithValue("@dashboardFk", DbType.Guid, nullForNothing(row.dashboardFk));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}
		
		public void update(RoleDashboard_rowdata row)
		{
		    row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// All non-key columns are overwritten from the row by id; a nonexistent id changes no
			// row.
			string sqlCommand = "update [RoleDashboard] set [roleFk] = @roleFk, [dashboardFk] = @dashboardFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
							 " where id = @id";
			using (var cmd = GetCommand(sqlCommand))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@roleFk", DbType.Guid, nullForNothing(row.roleFk));
				cmd.AddParameterWithValue("@dashboardFk", DbType.Guid, nullForNothing(row.dashboardFk));
				// Collapses the state to 1 unless it is exactly 2, so 0 → 1, 2 → 2, 7 → 1.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

    	protected override List<RoleDashboard_rowdata> ReadRows(IDataReader reader)
		{
			List<RoleDashboard_rowdata> resultList = new List<RoleDashboard_rowdata>();
			// Ordinals are taken once by column name, so the reader works for any column order; a
			// missing column throws here.
			int c_id = reader.GetOrdinal("id");
			int c_roleFk = reader.GetOrdinal("roleFk");
			int c_dashboardFk = reader.GetOrdinal("dashboardFk");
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
				
				// The foreign keys are read with GetGuid, which does not accept a NULL value in
				// either column.
				var rd = new RoleDashboard_rowdata(id, modSyncState, serverChangeDate) {
					roleFk = reader.GetGuid(c_roleFk),
					dashboardFk = reader.GetGuid(c_dashboardFk),
					isDeleted = reader.GetBoolean(c_isDeleted),
				};
				
				resultList.Add(rd);
			}

			return resultList;
		}

		protected override string tableName
		{
			get { return "[RoleDashboard]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[rd]"; }
		}

		protected override string standardColumns
		{
			// Every column is prefixed with [rd], which must stay in step with tableNameAlias.
			get { return " [rd].[id], [rd].[roleFk], [rd].[dashboardFk], [rd].[modSyncState], [rd].[serverChangeDate], [rd].[isDeleted] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
