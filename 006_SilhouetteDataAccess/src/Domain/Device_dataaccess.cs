/*
 * Reads and writes rows of the Device table, which holds an id, a deviceId string and the shared
 * sync and deletion columns. Insert and update stamp serverChangeDate on the row from the clock,
 * then bind the parameters and run DoQuery. ReadRows builds Device_rowdata objects from a reader
 * over the columns listed in standardColumns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using NodaTime;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain {
	internal abstract class Device_dataAccess : DataAccessBase<Device_rowdata> {

		#region Constructors

		private readonly NodaTime.IClock clock;

		/// <summary>
		/// A null clock argument falls back to SystemClock.Instance.
		/// </summary>
		public Device_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			this.clock = (clock ?? SystemClock.Instance);
		}
		#endregion

		#region Methods

		public void insert(Device_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Insert leaves modSyncState out of its column list, so the row's own sync state is
			// not written here.
			string sql = "insert [Device] (id, [deviceId], [serverChangeDate], [isDeleted]) values(@id, @deviceId, @serverChangeDate, @isDeleted)";
			
			using (var command = GetCommand(sql)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@deviceId", DbType.String, nullForNothing(row.deviceId));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(command);
			}
			
		}

		public void update(Device_rowdata row)
		{
			// The stamp is assigned to the row itself, so the caller sees the same
			// serverChangeDate that is written.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sql = "update [Device] set [deviceId] = @deviceId, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			
			using (var command = GetCommand(sql)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@deviceId", DbType.String, nullForNothing(row.deviceId));
				// A New row stays New; any other sync state, for example Changed or anything else
				// that is not New, is written as Changed.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(command);
			}
			
		}

		protected override List<Device_rowdata> ReadRows(IDataReader reader)
		{
			var results = new List<Device_rowdata>();
			// Column ordinals are resolved once by name before reading. Each must appear in
			// standardColumns, or GetOrdinal fails.
			int id_colOrd = reader.GetOrdinal("id");
			int deviceId_colOrd = reader.GetOrdinal("deviceId");
			int modSyncState_colOrd = reader.GetOrdinal("modSyncState");
			int serverChangeDate_colOrd = reader.GetOrdinal("serverChangeDate");
			int isDeleted_colOrd = reader.GetOrdinal("isDeleted");
			var foreignTableColumnIndexList = new List<Tuple<String, Int32>>();
			
			while(reader.Read())
			{
				var id = reader.GetGuid(id_colOrd);
				var modSyncState = (ModSyncState)reader.GetInt32(modSyncState_colOrd);
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_colOrd));
				var isDeleted = reader.GetBoolean(isDeleted_colOrd);
				var row = new Device_rowdata(id, (int)modSyncState, serverChangeDate);
				// GetString throws on a database null, so a row stored with a null deviceId is
				// read back with a null deviceId instead.
				row.deviceId = reader.IsDBNull(deviceId_colOrd) ? null : reader.GetString(deviceId_colOrd);
				row.isDeleted = reader.GetBoolean(isDeleted_colOrd);
				results.Add(row);
			}
			return results;
		}

		#endregion

		#region Concrete

		protected override string tableName { get { return "[Device]"; }}
		protected override string tableNameAlias { get { return "[d]"; }}
		/// <summary>
		/// Column list for the [d] alias, which must name every column ReadRows looks up.
		/// isSoftDelete below returns true for this table, which carries an isDeleted column.
		/// </summary>
		protected override string standardColumns { get { return " [d].[id], [d].[deviceId], [d].[modSyncState], [d].[serverChangeDate], [d].[isDeleted] "; }}

		protected override bool isSoftDelete { get { return true; }}
		
		#endregion
	}
}
