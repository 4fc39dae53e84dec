/*
 * Maps four tables (SurfaceModelVersion, SyncConflictLog, SystemEvent and TimelineSummary) to row
 * objects through abstract classes built on DataAccessBase. Each class writes through insert and
 * update. Both first stamp the row's serverChangeDate from an injectable clock, then bind every
 * field as a typed parameter and hand the command to DoQuery. Reading goes the other way: ReadRows
 * turns an open IDataReader into a list of row objects. The tableName, tableNameAlias,
 * standardColumns and isSoftDelete overrides describe each table to the base class. The classes
 * share no state; each holds only its own clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain {
	/// <summary>
	/// Data access for SurfaceModelVersion rows, whose table carries both an isDeleted flag and a
	/// modSyncState column.
	/// </summary>
	internal abstract class SurfaceModelVersion_dataAccess : DataAccessBase<SurfaceModelVersion_rowdata> {
		/// <summary>
		/// Source of every serverChangeDate this instance writes; fixed at construction and never
		/// replaced.
		/// </summary>
		private readonly IClock clock;

		/// <summary>
		/// A null clock falls back to SystemClock.Instance, so callers that pass nothing get real
		/// time; a supplied IClock makes the stamped times whatever that clock returns.
		/// </summary>
		public SurfaceModelVersion_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Stamps the row, then inserts it with all fields bound as parameters; modSyncState is not
		/// in the column list, so insert never writes it.
		/// </summary>
		public void insert(SurfaceModelVersion_rowdata row) {
			// The stamp is written onto the caller's row object before the query is built, so
			// after the call the row holds the same truncated instant that was sent to the
			// database.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string query = "insert [SurfaceModelVersion] (id, [description], [versionNumber], [processingVersionNumber], [imageCount], [serverChangeDate], [isDeleted]) values(@id, @description, @versionNumber, @processingVersionNumber, @imageCount, @serverChangeDate, @isDeleted)";
			using (IDbCommand command = GetCommand(query)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@versionNumber", DbType.Int32, nullForNothing(row.versionNumber));
				command.AddParameterWithValue("@processingVersionNumber", DbType.Int32, nullForNothing(row.processingVersionNumber));
				command.AddParameterWithValue("@imageCount", DbType.Int32, nullForNothing(row.imageCount));
				// No nullForNothing here, because serverChangeDate was set two steps above and is
				// always a real instant.
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(command);
			}
		}

		/// <summary>
		/// Overwrites every mutable column of the row whose id matches row.id, restamping
		/// serverChangeDate first exactly as insert does.
		/// </summary>
		public void update(SurfaceModelVersion_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string query = "update [SurfaceModelVersion] set [description] = @description, [versionNumber] = @versionNumber, [processingVersionNumber] = @processingVersionNumber, [imageCount] = @imageCount, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			using (IDbCommand command = GetCommand(query)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@versionNumber", DbType.Int32, nullForNothing(row.versionNumber));
				command.AddParameterWithValue("@processingVersionNumber", DbType.Int32, nullForNothing(row.processingVersionNumber));
				command.AddParameterWithValue("@imageCount", DbType.Int32, nullForNothing(row.imageCount));
				// Keeps New as New and turns any other state into Changed. For example, a row read
				// with state New stays New after any number of updates, while a row in any other
				// state is written back as Changed.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(command);
			}
		}

		/// <summary>
		/// Builds one row object per record until the reader is exhausted; an empty result set
		/// yields an empty list, not null.
		/// </summary>
		protected override List<SurfaceModelVersion_rowdata> ReadRows(IDataReader reader) {
			List<SurfaceModelVersion_rowdata> list = new List<SurfaceModelVersion_rowdata>();
			// Ordinals are looked up once before the loop and reused for every record, so the
			// result set must contain each of these named columns, as standardColumns supplies
			// them.
			int idOrdinal = reader.GetOrdinal("id");
			int descriptionOrdinal = reader.GetOrdinal("description");
			int versionNumberOrdinal = reader.GetOrdinal("versionNumber");
			int processingVersionNumberOrdinal = reader.GetOrdinal("processingVersionNumber");
			int imageCountOrdinal = reader.GetOrdinal("imageCount");
			int modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
			int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			int isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			while (reader.Read()) {
				// id, modSyncState and serverChangeDate are read first because the row constructor
				// takes them; the remaining fields are assigned afterwards.
				Guid id = reader.GetGuid(idOrdinal);
				int modSyncState = reader.GetInt32(modSyncStateOrdinal);
				// The stored DateTime is turned into a NodaTime Instant through ToInstantFromUtc,
				// matching the ToDateTimeUtc conversion used when writing.
				Instant serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();
				SurfaceModelVersion_rowdata item = new SurfaceModelVersion_rowdata(id, modSyncState, serverChangeDate);
				// description may be null and is read as null. The other reads do not check for DBNull,
				// so a null in any of those columns makes the typed getter throw, even though insert can
				// write null through nullForNothing.
				if (reader.IsDBNull(descriptionOrdinal)) { item.description = null; } else { item.description = reader.GetString(descriptionOrdinal); }
				item.versionNumber = reader.GetInt32(versionNumberOrdinal);
				item.processingVersionNumber = reader.GetInt32(processingVersionNumberOrdinal);
				item.imageCount = reader.GetInt32(imageCountOrdinal);
				item.isDeleted = reader.GetBoolean(isDeletedOrdinal);
				list.Add(item);
			}
			return list;
		}

		/// <summary>
		/// Table name in brackets, as used in the insert and update statements.
		/// </summary>
		protected override string tableName { get { return "[SurfaceModelVersion]"; } }
		/// <summary>
		/// Alias that every column in standardColumns is qualified with, so any query using that
		/// column list must alias the table as [smv].
		/// </summary>
		protected override string tableNameAlias { get { return "[smv]"; } }
		/// <summary>
		/// Same eight columns that ReadRows looks up by name; the list is padded with a space at
		/// each end.
		/// </summary>
		protected override string standardColumns { get { return " [smv].[id], [smv].[description], [smv].[versionNumber], [smv].[processingVersionNumber], [smv].[imageCount], [smv].[modSyncState], [smv].[serverChangeDate], [smv].[isDeleted] "; } }
		/// <summary>
		/// True here, matching the isDeleted column this table carries.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }
	}

	/// <summary>
	/// Data access for SyncConflictLog rows; unlike the other three tables it has neither an
	/// isDeleted nor a modSyncState column.
	/// </summary>
	internal abstract class SyncConflictLog_dataAccess : DataAccessBase<SyncConflictLog_rowdata> {
		private readonly IClock clock;

		/// <summary>
		/// Same clock fallback as the other classes: null means SystemClock.Instance.
		/// </summary>
		public SyncConflictLog_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Stamps serverChangeDate from the clock, then inserts all eight columns.
		/// </summary>
		public void insert(SyncConflictLog_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string query = "insert [SyncConflictLog] (id, [objectId], [objectType], [conflictType], [description], [deviceId], [connectLastCentralChangeDate], [serverChangeDate]) values(@id, @objectId, @objectType, @conflictType, @description, @deviceId, @connectLastCentralChangeDate, @serverChangeDate)";
			using (IDbCommand command = GetCommand(query)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@objectId", DbType.Guid, nullForNothing(row.objectId));
				command.AddParameterWithValue("@objectType", DbType.Int32, nullForNothing(row.objectType));
				command.AddParameterWithValue("@conflictType", DbType.Int32, nullForNothing(row.conflictType));
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@deviceId", DbType.String, nullForNothing(row.deviceId));
				// The date is bound through nullForNothing, as are every other field except id and
				// serverChangeDate.
				command.AddParameterWithValue("@connectLastCentralChangeDate", DbType.DateTime, nullForNothing(row.connectLastCentralChangeDate));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
		}

		/// <summary>
		/// Restamps and rewrites every column but id; with no modSyncState column there is no
		/// New/Changed step as in the other updates.
		/// </summary>
		public void update(SyncConflictLog_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string query = "update [SyncConflictLog] set [objectId] = @objectId, [objectType] = @objectType, [conflictType] = @conflictType, [description] = @description, [deviceId] = @deviceId, [connectLastCentralChangeDate] = @connectLastCentralChangeDate, [serverChangeDate] = @serverChangeDate  where id = @id";
			using (IDbCommand command = GetCommand(query)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@objectId", DbType.Guid, nullForNothing(row.objectId));
				command.AddParameterWithValue("@objectType", DbType.Int32, nullForNothing(row.objectType));
				command.AddParameterWithValue("@conflictType", DbType.Int32, nullForNothing(row.conflictType));
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@deviceId", DbType.String, nullForNothing(row.deviceId));
				command.AddParameterWithValue("@connectLastCentralChangeDate", DbType.DateTime, nullForNothing(row.connectLastCentralChangeDate));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
		}

		/// <summary>
		/// Reads records into SyncConflictLog_rowdata items; the constructor here takes only id and
		/// serverChangeDate, since there is no modSyncState to pass.
		/// </summary>
		protected override List<SyncConflictLog_rowdata> ReadRows(IDataReader reader) {
			List<SyncConflictLog_rowdata> list = new List<SyncConflictLog_rowdata>();
			int idOrdinal = reader.GetOrdinal("id");
			int objectIdOrdinal = reader.GetOrdinal("objectId");
			int objectTypeOrdinal = reader.GetOrdinal("objectType");
			int conflictTypeOrdinal = reader.GetOrdinal("conflictType");
			int descriptionOrdinal = reader.GetOrdinal("description");
			int deviceIdOrdinal = reader.GetOrdinal("deviceId");
			int connectLastCentralChangeDateOrdinal = reader.GetOrdinal("connectLastCentralChangeDate");
			int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			while (reader.Read()) {
				Guid id = reader.GetGuid(idOrdinal);
				Instant serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();
				SyncConflictLog_rowdata item = new SyncConflictLog_rowdata(id, serverChangeDate);
				item.objectId = reader.GetGuid(objectIdOrdinal);
				item.objectType = reader.GetInt32(objectTypeOrdinal);
				item.conflictType = reader.GetInt32(conflictTypeOrdinal);
				// description is the only column here read with a DBNull check, so a null
				// description comes back as null.
				if (reader.IsDBNull(descriptionOrdinal)) { item.description = null; } else { item.description = reader.GetString(descriptionOrdinal); }
				item.deviceId = reader.GetString(deviceIdOrdinal);
				// Read through the GetDateTimeUtc extension, unlike serverChangeDate, which goes
				// through GetDateTime and ToInstantFromUtc.
				item.connectLastCentralChangeDate = reader.GetDateTimeUtc(connectLastCentralChangeDateOrdinal);
				list.Add(item);
			}
			return list;
		}

		protected override string tableName { get { return "[SyncConflictLog]"; } }
		/// <summary>
		/// Columns in standardColumns are qualified with this alias.
		/// </summary>
		protected override string tableNameAlias { get { return "[scl]"; } }
		protected override string standardColumns { get { return " [scl].[id], [scl].[objectId], [scl].[objectType], [scl].[conflictType], [scl].[description], [scl].[deviceId], [scl].[connectLastCentralChangeDate], [scl].[serverChangeDate] "; } }
		/// <summary>
		/// False, since this table has no isDeleted column to mark.
		/// </summary>
		protected override bool isSoftDelete { get { return false; } }
	}

	/// <summary>
	/// Data access for SystemEvent rows, which carry event data, created and processed dates, a
	/// soft-delete flag and modSyncState.
	/// </summary>
	internal abstract class SystemEvent_dataAccess : DataAccessBase<SystemEvent_rowdata> {
		private readonly IClock clock;

		/// <summary>
		/// Null clock falls back to SystemClock.Instance.
		/// </summary>
		public SystemEvent_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Inserts the row after stamping serverChangeDate; as with SurfaceModelVersion,
		/// modSyncState is left out of the insert.
		/// </summary>
		public void insert(SystemEvent_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string query = "insert [SystemEvent] (id, [eventType], [data], [createdDate], [processedDate], [isDeleted], [serverChangeDate], [objectId]) values(@id, @eventType, @data, @createdDate, @processedDate, @isDeleted, @serverChangeDate, @objectId)";
			using (IDbCommand command = GetCommand(query)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@eventType", DbType.Int32, nullForNothing(row.eventType));
				command.AddParameterWithValue("@data", DbType.String, nullForNothing(row.data));
				command.AddParameterWithValue("@createdDate", DbType.DateTime, nullForNothing(row.createdDate));
				// processedDate goes through nullForNothing, and ReadRows reads it back with a
				// DBNull check, so a null here comes back as null.
				command.AddParameterWithValue("@processedDate", DbType.DateTime, nullForNothing(row.processedDate));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@objectId", DbType.Guid, nullForNothing(row.objectId));
				DoQuery(command);
			}
		}

		/// <summary>
		/// Rewrites every mutable column of the row matching row.id, restamping serverChangeDate
		/// first.
		/// </summary>
		public void update(SystemEvent_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string query = "update [SystemEvent] set [eventType] = @eventType, [data] = @data, [createdDate] = @createdDate, [processedDate] = @processedDate, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [objectId] = @objectId  where id = @id";
			using (IDbCommand command = GetCommand(query)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@eventType", DbType.Int32, nullForNothing(row.eventType));
				command.AddParameterWithValue("@data", DbType.String, nullForNothing(row.data));
				command.AddParameterWithValue("@createdDate", DbType.DateTime, nullForNothing(row.createdDate));
				command.AddParameterWithValue("@processedDate", DbType.DateTime, nullForNothing(row.processedDate));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// Same rule as the other updates: New stays New and any other state is written as
				// Changed.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				command.AddParameterWithValue("@objectId", DbType.Guid, nullForNothing(row.objectId));
				DoQuery(command);
			}
		}

		/// <summary>
		/// Same read pattern as the other tables: ordinals once, then one item per record, with id,
		/// modSyncState and serverChangeDate fed to the constructor.
		/// </summary>
		protected override List<SystemEvent_rowdata> ReadRows(IDataReader reader) {
			List<SystemEvent_rowdata> list = new List<SystemEvent_rowdata>();
			int idOrdinal = reader.GetOrdinal("id");
			int eventTypeOrdinal = reader.GetOrdinal("eventType");
			int dataOrdinal = reader.GetOrdinal("data");
			int createdDateOrdinal = reader.GetOrdinal("createdDate");
			int processedDateOrdinal = reader.GetOrdinal("processedDate");
			int isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			int modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
			int objectIdOrdinal = reader.GetOrdinal("objectId");
			while (reader.Read()) {
				Guid id = reader.GetGuid(idOrdinal);
				int modSyncState = reader.GetInt32(modSyncStateOrdinal);
				Instant serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();
				SystemEvent_rowdata item = new SystemEvent_rowdata(id, modSyncState, serverChangeDate);
				item.eventType = reader.GetInt32(eventTypeOrdinal);
				// data and processedDate are the two columns read with a DBNull check; each
				// becomes null when the database value is null.
				if (reader.IsDBNull(dataOrdinal)) { item.data = null; } else { item.data = reader.GetString(dataOrdinal); }
				item.createdDate = reader.GetDateTimeUtc(createdDateOrdinal);
				if (reader.IsDBNull(processedDateOrdinal)) { item.processedDate = null; } else { item.processedDate = reader.GetDateTimeUtc(processedDateOrdinal); }
				item.isDeleted = reader.GetBoolean(isDeletedOrdinal);
				item.objectId = reader.GetGuid(objectIdOrdinal);
				list.Add(item);
			}
			return list;
		}

		protected override string tableName { get { return "[SystemEvent]"; } }
		protected override string tableNameAlias { get { return "[se]"; } }
		/// <summary>
		/// Nine columns, all qualified with [se], matching the names ReadRows looks up.
		/// </summary>
		protected override string standardColumns { get { return " [se].[id], [se].[eventType], [se].[data], [se].[createdDate], [se].[processedDate], [se].[isDeleted], [se].[serverChangeDate], [se].[modSyncState], [se].[objectId] "; } }
		/// <summary>
		/// True, matching the isDeleted column written by insert and update.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }
	}

	/// <summary>
	/// Data access for TimelineSummary rows, each tying an assessmentTypeVersionFk and an
	/// attributeTypeFk to a label and an orderIndex.
	/// </summary>
	internal abstract class TimelineSummary_dataAccess : DataAccessBase<TimelineSummary_rowdata> {
		private readonly IClock clock;

		/// <summary>
		/// Null clock falls back to SystemClock.Instance.
		/// </summary>
		public TimelineSummary_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Stamps serverChangeDate, then inserts both foreign-key Guids, label, orderIndex and
		/// isDeleted; modSyncState is not part of the insert.
		/// </summary>
		public void insert(TimelineSummary_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string query = "insert [TimelineSummary] (id, [assessmentTypeVersionFk], [attributeTypeFk], [label], [orderIndex], [isDeleted], [serverChangeDate]) values(@id, @assessmentTypeVersionFk, @attributeTypeFk, @label, @orderIndex, @isDeleted, @serverChangeDate)";
			using (IDbCommand command = GetCommand(query)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
				command.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
				command.AddParameterWithValue("@label", DbType.String, nullForNothing(row.label));
				command.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
		}

		/// <summary>
		/// Rewrites the foreign keys, label, orderIndex, isDeleted, modSyncState and
		/// serverChangeDate for the row matching row.id.
		/// </summary>
		public void update(TimelineSummary_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string query = "update [TimelineSummary] set [assessmentTypeVersionFk] = @assessmentTypeVersionFk, [attributeTypeFk] = @attributeTypeFk, [label] = @label, [orderIndex] = @orderIndex, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";
			using (IDbCommand command = GetCommand(query)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
				command.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
				command.AddParameterWithValue("@label", DbType.String, nullForNothing(row.label));
				command.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// New stays New; any other state is written as Changed, so the New flag survives
				// repeated updates.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
		}

		/// <summary>
		/// Unlike the other readers, none of the fields assigned after construction is checked for
		/// DBNull.
		/// </summary>
		protected override List<TimelineSummary_rowdata> ReadRows(IDataReader reader) {
			List<TimelineSummary_rowdata> list = new List<TimelineSummary_rowdata>();
			int idOrdinal = reader.GetOrdinal("id");
			int assessmentTypeVersionFkOrdinal = reader.GetOrdinal("assessmentTypeVersionFk");
			int attributeTypeFkOrdinal = reader.GetOrdinal("attributeTypeFk");
			int labelOrdinal = reader.GetOrdinal("label");
			int orderIndexOrdinal = reader.GetOrdinal("orderIndex");
			int isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			int modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
			int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			while (reader.Read()) {
				Guid id = reader.GetGuid(idOrdinal);
				int modSyncState = reader.GetInt32(modSyncStateOrdinal);
				Instant serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();
				TimelineSummary_rowdata item = new TimelineSummary_rowdata(id, modSyncState, serverChangeDate);
				// Both foreign keys are read as Guids straight into the row.
				item.assessmentTypeVersionFk = reader.GetGuid(assessmentTypeVersionFkOrdinal);
				item.attributeTypeFk = reader.GetGuid(attributeTypeFkOrdinal);
				item.label = reader.GetString(labelOrdinal);
				item.orderIndex = reader.GetInt32(orderIndexOrdinal);
				item.isDeleted = reader.GetBoolean(isDeletedOrdinal);
				list.Add(item);
			}
			return list;
		}

		protected override string tableName { get { return "[TimelineSummary]"; } }
		/// <summary>
		/// Alias that qualifies every column in standardColumns.
		/// </summary>
		protected override string tableNameAlias { get { return "[ts]"; } }
		/// <summary>
		/// Eight columns, the same names ReadRows looks up.
		/// </summary>
		protected override string standardColumns { get { return " [ts].[id], [ts].[assessmentTypeVersionFk], [ts].[attributeTypeFk], [ts].[label], [ts].[orderIndex], [ts].[isDeleted], [ts].[modSyncState], [ts].[serverChangeDate] "; } }
		/// <summary>
		/// True, matching the isDeleted column this table carries.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }
	}
}
