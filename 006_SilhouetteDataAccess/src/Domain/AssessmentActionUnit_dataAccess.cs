/*
 * Reads and writes rows of the AssessmentActionUnit table. Each row pairs a unit with an
 * assessment action by GUID keys, and isDeleted marks it as deleted. insert and update stamp
 * serverChangeDate from the clock and hand a parameterised statement to DoQuery; update also
 * writes modSyncState. ReadRows rebuilds row objects from the columns that standardColumns selects
 * under the [aau] alias.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;


namespace Silhouette.DataAccess.Domain {

	internal abstract class AssessmentActionUnit_dataAccess : DataAccessBase<AssessmentActionUnit_rowdata> {

		/// <summary>
		/// Clock used for serverChangeDate; passing one in replaces the system clock.
		/// </summary>
		private readonly IClock clock;

		public AssessmentActionUnit_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			// SystemClock.Instance is used when no clock is supplied.
			this.clock = clock ?? SystemClock.Instance;
		}


		/// <remarks> id, [unitFk], [assessmentActionFk], [isDeleted], [serverChangeDate] are not nullable in the database, so cannot be null </remarks>
		public void insert(AssessmentActionUnit_rowdata row) {
			// The stamp is assigned to the caller's row, so the row object afterwards carries the
			// same serverChangeDate that was inserted.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string statement = "insert [AssessmentActionUnit] (id, [unitFk], [assessmentActionFk], [isDeleted], [serverChangeDate]) values(@id, @unitFk, @assessmentActionFk, @isDeleted, @serverChangeDate)";
			using(IDbCommand command = GetCommand(statement)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
				command.AddParameterWithValue("@assessmentActionFk", DbType.Guid, nullForNothing(row.assessmentActionFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Written as a UTC DateTime and read back with ToInstantFromUtc, so a round trip
				// keeps the same instant.
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
		}

		/// <summary>
		/// Rewrites all mapped columns of the record matching row.id; when no record matches, the
		/// statement changes nothing.
		/// </summary>
		public void update(AssessmentActionUnit_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string statement = "update [AssessmentActionUnit] set [unitFk] = @unitFk, [assessmentActionFk] = @assessmentActionFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState  where id = @id";
			using(IDbCommand command = GetCommand(statement)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
				command.AddParameterWithValue("@assessmentActionFk", DbType.Guid, nullForNothing(row.assessmentActionFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// Editing a row at the server means we need to manually change the modSyncState so we can identify the updated rows for synchronization.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				// modSyncState goes out as 2 if the row holds 2, otherwise as 1 (0 becomes 1, 1
				// stays 1); the row object's own modSyncState is not updated.
				DoQuery(command);
			}
		}


		protected override List<AssessmentActionUnit_rowdata> ReadRows(IDataReader reader) {
			var result = new List<AssessmentActionUnit_rowdata>();

			// Ordinals are resolved once, before the loop, and a name absent from the result set
			// makes the lookup fail, so standardColumns must list all six.
			int columnIndex_id = reader.GetOrdinal("id");
			int columnIndex_unitFk = reader.GetOrdinal("unitFk");
			int columnIndex_assessmentActionFk = reader.GetOrdinal("assessmentActionFk");
			int columnIndex_isDeleted = reader.GetOrdinal("isDeleted");
			int columnIndex_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int columnIndex_modSyncState = reader.GetOrdinal("modSyncState");

			var missingForeignKeyFields = new List<Tuple<string, int>>();

			// An empty reader yields an empty list.
			while (reader.Read()) {
				var id = reader.GetGuid(columnIndex_id);
				int modSyncState = reader.GetInt32(columnIndex_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(columnIndex_serverChangeDate).ToInstantFromUtc();
				bool isDeleted = reader.GetBoolean(columnIndex_isDeleted);
				// The constructor receives id, modSyncState and serverChangeDate; the remaining
				// fields are set below.
				var row = new AssessmentActionUnit_rowdata(id, modSyncState, serverChangeDate);
				
				// Keys are read with GetGuid and no DBNull check, relying on the non-nullable
				// columns named in the insert remarks.
				row.unitFk = reader.GetGuid(columnIndex_unitFk);
				row.assessmentActionFk = reader.GetGuid(columnIndex_assessmentActionFk);
				row.isDeleted = reader.GetBoolean(columnIndex_isDeleted);

				result.Add(row);
			}
			return result;
		}

		protected override string tableName { get { return "[AssessmentActionUnit]"; } }
		protected override string tableNameAlias { get { return "[aau]"; } }

		/// <summary>
		/// Columns qualified with the [aau] alias; these names must match the GetOrdinal lookups in
		/// ReadRows.
		/// </summary>
		protected override string standardColumns { get { return " [aau].[id], [aau].[unitFk], [aau].[assessmentActionFk], [aau].[isDeleted], [aau].[serverChangeDate], [aau].[modSyncState] "; } }


		/// <summary>
		/// Declares the table soft-deleted to DataAccessBase, consistent with the isDeleted column
		/// written on insert and update.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }

	}

} // Silhouette.DataAccess.Domain
