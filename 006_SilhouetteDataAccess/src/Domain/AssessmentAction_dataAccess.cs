/*
 * Reads and writes rows of the AssessmentAction table. Each row holds an action type code and a
 * trigger type code, a name, condition text, an all-units flag, a description, an optional
 * assessment type key, a definition version range, a status code and the isDeleted flag. insert
 * and update stamp serverChangeDate from the clock and pass a parameterised statement to DoQuery;
 * update also writes modSyncState. ReadRows maps the columns listed in standardColumns under the
 * [aa] alias into row objects, and GetGeneralOrderByString supplies ordering by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;


namespace Silhouette.DataAccess.Domain {

	internal abstract class AssessmentAction_dataAccess : DataAccessBase<AssessmentAction_rowdata> {

		/// <summary>
		/// Provides the instant that insert and update stamp onto serverChangeDate; an injected
		/// clock replaces the system clock.
		/// </summary>
		private readonly IClock clock;

		/// <summary>
		/// Supplies the ordering clause to DataAccessBase; the leading and trailing spaces let it
		/// be joined to other SQL text without extra separators. name is nullable, as ReadRows
		/// shows, so rows with no name are still part of the ordered result.
		/// </summary>
		protected override string GetGeneralOrderByString() {
			return " order by name ";
		}

		public AssessmentAction_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			// When no clock is passed, SystemClock.Instance provides the current time.
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <remarks> id, [actionType], [triggerType], [isDeleted], [serverChangeDate] are not nullable in the database, so cannot be null </remarks>
		public void insert(AssessmentAction_rowdata row) {
			// The stamp is written onto the caller's row before binding, so the row object and the
			// inserted record carry the same serverChangeDate.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string statement = "insert [AssessmentAction] (id, [actionType], [triggerType], [name], [condition], [allUnits], [description], [assessmentTypeFk], [isDeleted], [serverChangeDate], [minDefinitionVersion], [maxDefinitionVersion], [status]) values(@id, @actionType, @triggerType, @name, @condition, @allUnits, @description, @assessmentTypeFk, @isDeleted, @serverChangeDate, @minDefinitionVersion, @maxDefinitionVersion, @status)";
			// The command is disposed at the end of the block, including when DoQuery throws.
			using(IDbCommand command = GetCommand(statement)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				// actionType and triggerType are integer codes bound as Int32; status, further
				// down, is bound as Int16, matching the GetInt16 read in ReadRows.
				command.AddParameterWithValue("@actionType", DbType.Int32, nullForNothing(row.actionType));
				command.AddParameterWithValue("@triggerType", DbType.Int32, nullForNothing(row.triggerType));
				command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				command.AddParameterWithValue("@condition", DbType.String, nullForNothing(row.condition));
				command.AddParameterWithValue("@allUnits", DbType.Boolean, nullForNothing(row.allUnits));
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@assessmentTypeFk", DbType.Guid, nullForNothing(row.assessmentTypeFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Stored as UTC and read back with ToInstantFromUtc, so the instant survives the
				// round trip unchanged.
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// Both version bounds are nullable ints, so either end of the range may be absent;
				// ReadRows reads each with an IsDBNull check.
				command.AddParameterWithValue("@minDefinitionVersion", DbType.Int32, nullForNothing(row.minDefinitionVersion));
				command.AddParameterWithValue("@maxDefinitionVersion", DbType.Int32, nullForNothing(row.maxDefinitionVersion));
				command.AddParameterWithValue("@status", DbType.Int16, nullForNothing(row.status));
				DoQuery(command);
			}
		}

		/// <summary>
		/// Replaces every mapped column of the record whose id equals row.id, including name,
		/// condition and the version range; when no record has that id, nothing is changed.
		/// </summary>
		public void update(AssessmentAction_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string statement = "update [AssessmentAction] set [actionType] = @actionType, [triggerType] = @triggerType, [name] = @name, [condition] = @condition, [allUnits] = @allUnits, [description] = @description, [assessmentTypeFk] = @assessmentTypeFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [minDefinitionVersion] = @minDefinitionVersion, [maxDefinitionVersion] = @maxDefinitionVersion, [status] = @status  where id = @id";
			using(IDbCommand command = GetCommand(statement)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@actionType", DbType.Int32, nullForNothing(row.actionType));
				command.AddParameterWithValue("@triggerType", DbType.Int32, nullForNothing(row.triggerType));
				command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				command.AddParameterWithValue("@condition", DbType.String, nullForNothing(row.condition));
				command.AddParameterWithValue("@allUnits", DbType.Boolean, nullForNothing(row.allUnits));
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@assessmentTypeFk", DbType.Guid, nullForNothing(row.assessmentTypeFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// Editing a row at the server means we need to manually change the modSyncState so we can identify the updated rows for synchronization.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@minDefinitionVersion", DbType.Int32, nullForNothing(row.minDefinitionVersion));
				command.AddParameterWithValue("@maxDefinitionVersion", DbType.Int32, nullForNothing(row.maxDefinitionVersion));
				command.AddParameterWithValue("@status", DbType.Int16, nullForNothing(row.status));
				// modSyncState was bound as 2 only when the row already held 2, and as 1 for any
				// other value, so a row read with 0 is saved with 1; row.modSyncState in memory
				// keeps its old value.
				DoQuery(command);
			}
		}

		protected override List<AssessmentAction_rowdata> ReadRows(IDataReader reader) {
			var result = new List<AssessmentAction_rowdata>();

			// All fourteen ordinals are resolved once, before the loop; a name missing from the
			// result set makes GetOrdinal fail, so standardColumns must keep every one of these
			// columns.
			int columnIndex_id = reader.GetOrdinal("id");
			int columnIndex_actionType = reader.GetOrdinal("actionType");
			int columnIndex_triggerType = reader.GetOrdinal("triggerType");
			int columnIndex_name = reader.GetOrdinal("name");
			int columnIndex_condition = reader.GetOrdinal("condition");
			int columnIndex_allUnits = reader.GetOrdinal("allUnits");
			int columnIndex_description = reader.GetOrdinal("description");
			int columnIndex_assessmentTypeFk = reader.GetOrdinal("assessmentTypeFk");
			int columnIndex_isDeleted = reader.GetOrdinal("isDeleted");
			int columnIndex_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int columnIndex_modSyncState = reader.GetOrdinal("modSyncState");
			int columnIndex_minDefinitionVersion = reader.GetOrdinal("minDefinitionVersion");
			int columnIndex_maxDefinitionVersion = reader.GetOrdinal("maxDefinitionVersion");
			int columnIndex_status = reader.GetOrdinal("status");

			var missingForeignKeyFields = new List<Tuple<string, int>>();

			// If the reader has no rows, the loop is skipped and an empty list is returned.
			while (reader.Read()) {
				var id = reader.GetGuid(columnIndex_id);
				int modSyncState = reader.GetInt32(columnIndex_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(columnIndex_serverChangeDate).ToInstantFromUtc();
				bool isDeleted = reader.GetBoolean(columnIndex_isDeleted);
				// Only id, modSyncState and serverChangeDate are constructor arguments; every
				// other field is assigned after construction.
				var row = new AssessmentAction_rowdata(id, modSyncState, serverChangeDate);
				
				// actionType and triggerType are read without a DBNull check, relying on these
				// columns being non-nullable as the insert remarks state.
				row.actionType = reader.GetInt32(columnIndex_actionType);
				row.triggerType = reader.GetInt32(columnIndex_triggerType);
				// name and description turn DBNull into a null string rather than calling
				// GetString on it.
				row.name = reader.IsDBNull(columnIndex_name) ? null : reader.GetString(columnIndex_name);
				row.condition = reader.GetString(columnIndex_condition);
				// allUnits and assessmentTypeFk map DBNull to a null bool? and a null Guid?
				// respectively.
				row.allUnits = reader.IsDBNull(columnIndex_allUnits) ? default(bool? ) : reader.GetBoolean(columnIndex_allUnits);
				row.description = reader.IsDBNull(columnIndex_description) ? null : reader.GetString(columnIndex_description);
				row.assessmentTypeFk = reader.IsDBNull(columnIndex_assessmentTypeFk) ? default(Guid? ) : reader.GetGuid(columnIndex_assessmentTypeFk);
				row.isDeleted = reader.GetBoolean(columnIndex_isDeleted);
				// A DBNull bound leaves the int? null; a stored value such as 3 reads back as 3,
				// so a range with only a maximum keeps minDefinitionVersion null.
				row.minDefinitionVersion = reader.IsDBNull(columnIndex_minDefinitionVersion) ? default(int? ) : reader.GetInt32(columnIndex_minDefinitionVersion);
				row.maxDefinitionVersion = reader.IsDBNull(columnIndex_maxDefinitionVersion) ? default(int? ) : reader.GetInt32(columnIndex_maxDefinitionVersion);
				// Read with GetInt16, matching the DbType.Int16 used for status by insert and
				// update.
				row.status = reader.GetInt16(columnIndex_status);

				result.Add(row);
			}
			return result;
		}

		protected override string tableName { get { return "[AssessmentAction]"; } }
		protected override string tableNameAlias { get { return "[aa]"; } }

		/// <summary>
		/// Columns qualified with the [aa] alias; each name must match a GetOrdinal lookup in
		/// ReadRows.
		/// </summary>
		protected override string standardColumns { get { return " [aa].[id], [aa].[actionType], [aa].[triggerType], [aa].[name], [aa].[condition], [aa].[allUnits], [aa].[description], [aa].[assessmentTypeFk], [aa].[isDeleted], [aa].[serverChangeDate], [aa].[modSyncState], [aa].[minDefinitionVersion], [aa].[maxDefinitionVersion], [aa].[status] "; } }

		/// <summary>
		/// Reports to DataAccessBase that this table is soft-deleted, matching the isDeleted column
		/// written on insert and update.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }

	}

} // Silhouette.DataAccess.Domain
