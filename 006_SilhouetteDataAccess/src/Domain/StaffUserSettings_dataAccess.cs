/*
 * Reads and writes rows of the StaffUserSettings table as StaffUserSettings_rowdata objects, on
 * top of a base class that supplies command creation, the standard select builder and query
 * execution. SelectByUserId fetches one row by staff user key, and ReadRows is the override that
 * turns a data reader into row objects. insert and update both stamp serverChangeDate from the
 * injected clock before binding parameters, so the row passed in is changed as a side effect. The
 * alias and column list defined here must match the column names ReadRows looks up.
 */
namespace Silhouette.DataAccess.Domain
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;

	using Dapper;
	using NodaTime;

	using Silhouette.DataAccess;
	using Silhouette.DataAccess.Framework;
	using Silhouette.DataAccess.Domain.RowClasses;

	using Silhouette.DataAccess.Extensions;

	internal abstract class StaffUserSettings_dataAccess : DataAccessBase<StaffUserSettings_rowdata>
	{
		public StaffUserSettings_rowdata SelectByUserId(Guid userId)
		{
			// The filter is written against tableNameAlias, so it reads [sus].staffUserFk =
			// @StaffUserId and lines up with the aliased columns in standardColumns.
			var sql = GetStandardSelect(false, tableNameAlias + ".staffUserFk = @StaffUserId");
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@StaffUserId", DbType.Guid, userId);
				return doSelectOneQuery(command);
			}
		}

		private readonly IClock clock;
		public StaffUserSettings_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// A caller may pass its own IClock to control the serverChangeDate stamped by insert
			// and update; without one the system clock is used.
			this.clock = clock ?? SystemClock.Instance;
		}

		protected override List<StaffUserSettings_rowdata> ReadRows(IDataReader reader)
		{
			var rowList = new List<StaffUserSettings_rowdata>();
			// Ordinals are resolved once, before the loop, so each row reads by index; GetOrdinal
			// throws if the select did not return a column of that name.
			int i__id = reader.GetOrdinal("id");
			int i__staffUserFk = reader.GetOrdinal("staffUserFk");
			int i__lastNetworkFk = reader.GetOrdinal("lastNetworkFk");
			int i__lastQueuedWelcomeEmailDate = reader.GetOrdinal("lastQueuedWelcomeEmailDate");
			int i__showMobile2DFirstUse = reader.GetOrdinal("showMobile2DFirstUse");
			int i__showMobile3DFirstUse = reader.GetOrdinal("showMobile3DFirstUse");
			int i__serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int i__defaultFiducialTypeFk = reader.GetOrdinal("defaultFiducialTypeFk");
			int i__modSyncState = reader.GetOrdinal("modSyncState");


			var autoSync = new List<Tuple<string, int>>();


			while (reader.Read())
			{
				var __id = reader.GetGuid(i__id);
				var modSyncState = reader.GetInt32(i__modSyncState);
				// The stored value is read as a plain DateTime and treated as UTC, the same form
				// insert and update write with ToDateTimeUtc.
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(i__serverChangeDate));
				// Only id, modSyncState and serverChangeDate go through the constructor; every
				// other field is assigned afterwards.
				var row = new StaffUserSettings_rowdata(__id, modSyncState, serverChangeDate);
				row.staffUserFk = reader.GetGuid(i__staffUserFk);
				// Nullable columns are checked with IsDBNull first, because GetGuid and
				// GetDateTimeOffset throw on a database NULL.
				if (reader.IsDBNull(i__lastNetworkFk))
				{
					row.lastNetworkFk = null;
				}
				else
				{
					row.lastNetworkFk = reader.GetGuid(i__lastNetworkFk);
				}
				if (reader.IsDBNull(i__lastQueuedWelcomeEmailDate))
				{
					row.lastQueuedWelcomeEmailDate = null;
				}
				else
				{
					row.lastQueuedWelcomeEmailDate = reader.GetDateTimeOffset(i__lastQueuedWelcomeEmailDate);
				}
				// staffUserFk and both flags are read without a null check, so a NULL in any of
				// these columns makes the read throw.
				row.showMobile2DFirstUse = reader.GetBoolean(i__showMobile2DFirstUse);
				row.showMobile3DFirstUse = reader.GetBoolean(i__showMobile3DFirstUse);
				if (reader.IsDBNull(i__defaultFiducialTypeFk))
				{
					row.defaultFiducialTypeFk = null;
				}
				else
				{
					row.defaultFiducialTypeFk = reader.GetGuid(i__defaultFiducialTypeFk);
				}
				rowList.Add(row);
			}


			return rowList;
		}

		protected override string tableName { get { return "[StaffUserSettings]"; } }
		protected override string tableNameAlias { get { return "[sus]"; } }
		protected override string standardColumns {
			get
			{
				return " [sus].[id], [sus].[staffUserFk], [sus].[lastNetworkFk], [sus].[lastQueuedWelcomeEmailDate], [sus].[showMobile2DFirstUse], [sus].[showMobile3DFirstUse], [sus].[serverChangeDate], [sus].[defaultFiducialTypeFk], [sus].[modSyncState] ";
			}
		}
		protected override bool isSoftDelete { get { return false; } }

		public void insert(StaffUserSettings_rowdata row)
		{
			// The stamp is set before the command is built, so the value written to the database
			// is the same one left on the row object.
			row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();


			// modSyncState is not in the column list, so a new row gets whatever the table
			// supplies for it.
			string sql = "insert [StaffUserSettings] (id, [staffUserFk], [lastNetworkFk], [lastQueuedWelcomeEmailDate], [showMobile2DFirstUse], [showMobile3DFirstUse], [serverChangeDate], [defaultFiducialTypeFk]) values(@id, @staffUserFk, @lastNetworkFk, @lastQueuedWelcomeEmailDate, @showMobile2DFirstUse, @showMobile3DFirstUse, @serverChangeDate, @defaultFiducialTypeFk)";
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				command.AddParameterWithValue("@lastNetworkFk", DbType.Guid, nullForNothing(row.lastNetworkFk));
				command.AddParameterWithValue("@lastQueuedWelcomeEmailDate", DbType.DateTimeOffset, nullForNothing(row.lastQueuedWelcomeEmailDate));
				command.AddParameterWithValue("@showMobile2DFirstUse", DbType.Boolean, nullForNothing(row.showMobile2DFirstUse));
				command.AddParameterWithValue("@showMobile3DFirstUse", DbType.Boolean, nullForNothing(row.showMobile3DFirstUse));
				// serverChangeDate is bound as a UTC DateTime, matching how ReadRows converts it
				// back to an Instant.
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@defaultFiducialTypeFk", DbType.Guid, nullForNothing(row.defaultFiducialTypeFk));
				DoQuery(command);
			}
		}

		public void update(StaffUserSettings_rowdata row)
		{
			row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();


			// The where clause matches on id alone, so staffUserFk can be changed here along with
			// the other columns.
			string sql = "update [StaffUserSettings] set [staffUserFk] = @staffUserFk, [lastNetworkFk] = @lastNetworkFk, [lastQueuedWelcomeEmailDate] = @lastQueuedWelcomeEmailDate, [showMobile2DFirstUse] = @showMobile2DFirstUse, [showMobile3DFirstUse] = @showMobile3DFirstUse, [serverChangeDate] = @serverChangeDate, [defaultFiducialTypeFk] = @defaultFiducialTypeFk, [modSyncState] = @modSyncState  where id = @id";
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				command.AddParameterWithValue("@lastNetworkFk", DbType.Guid, nullForNothing(row.lastNetworkFk));
				command.AddParameterWithValue("@lastQueuedWelcomeEmailDate", DbType.DateTimeOffset, nullForNothing(row.lastQueuedWelcomeEmailDate));
				command.AddParameterWithValue("@showMobile2DFirstUse", DbType.Boolean, nullForNothing(row.showMobile2DFirstUse));
				command.AddParameterWithValue("@showMobile3DFirstUse", DbType.Boolean, nullForNothing(row.showMobile3DFirstUse));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@defaultFiducialTypeFk", DbType.Guid, nullForNothing(row.defaultFiducialTypeFk));
				// Any state other than 2 is written as 1; for example a row holding 0 or 3 is
				// stored as 1, while 2 is kept.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1); //probably not required but kept here as a safeguard
				DoQuery(command);
			}
		}
	}
}
