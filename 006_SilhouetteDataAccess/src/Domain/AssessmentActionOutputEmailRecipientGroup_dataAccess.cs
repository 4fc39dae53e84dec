/*
 * Reads and writes rows of the AssessmentActionOutputEmailRecipientGroup table. Each row links a
 * recipient group to an assessment action output email through two GUID keys, and isDeleted marks
 * it as deleted. insert and update both stamp the row's serverChangeDate from the clock, build a
 * parameterised statement and hand it to DoQuery; update also writes modSyncState. ReadRows turns
 * reader results back into row objects, looking columns up by the names that standardColumns
 * selects under the [aaoerg] alias.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;


namespace Silhouette.DataAccess.Domain {

	internal abstract class AssessmentActionOutputEmailRecipientGroup_dataAccess : DataAccessBase<AssessmentActionOutputEmailRecipientGroup_rowdata> {

		/// <summary>
		/// Source of serverChangeDate for insert and update; a caller can pass its own clock, such
		/// as a fixed one, in place of the system clock.
		/// </summary>
		private readonly IClock clock;

		public AssessmentActionOutputEmailRecipientGroup_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			// Falls back to SystemClock.Instance when no clock is given, so the one-argument
			// constructor stamps rows with the current system time.
			this.clock = clock ?? SystemClock.Instance;
		}


		/// <remarks> id, [recipientGroupFk], [assessmentActionOutputEmailFk], [isDeleted], [serverChangeDate] are not nullable in the database, so cannot be null </remarks>
		public void insert(AssessmentActionOutputEmailRecipientGroup_rowdata row) {
			// The stamped instant is written back onto the caller's row before it is sent, so
			// after the call the row object holds the same serverChangeDate that went to the
			// database.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string statement = "insert [AssessmentActionOutputEmailRecipientGroup] (id, [recipientGroupFk], [assessmentActionOutputEmailFk], [isDeleted], [serverChangeDate]) values(@id, @recipientGroupFk, @assessmentActionOutputEmailFk, @isDeleted, @serverChangeDate)";
			// The command is disposed when the block ends, including when DoQuery throws.
			using(IDbCommand command = GetCommand(statement)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@recipientGroupFk", DbType.Guid, nullForNothing(row.recipientGroupFk));
				command.AddParameterWithValue("@assessmentActionOutputEmailFk", DbType.Guid, nullForNothing(row.assessmentActionOutputEmailFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Converted to a UTC DateTime; ReadRows reverses this with ToInstantFromUtc, so
				// the stored value reads back as the same instant.
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
		}

		/// <summary>
		/// Overwrites every mapped column of the row whose id equals row.id; when no row has that
		/// id, the statement matches nothing.
		/// </summary>
		public void update(AssessmentActionOutputEmailRecipientGroup_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string statement = "update [AssessmentActionOutputEmailRecipientGroup] set [recipientGroupFk] = @recipientGroupFk, [assessmentActionOutputEmailFk] = @assessmentActionOutputEmailFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState  where id = @id";
			using(IDbCommand command = GetCommand(statement)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@recipientGroupFk", DbType.Guid, nullForNothing(row.recipientGroupFk));
				command.AddParameterWithValue("@assessmentActionOutputEmailFk", DbType.Guid, nullForNothing(row.assessmentActionOutputEmailFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// Editing a row at the server means we need to manually change the modSyncState so we can identify the updated rows for synchronization.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				// modSyncState is sent as 2 only when the row already holds 2; any other value,
				// such as 0 or 1, is sent as 1. row.modSyncState itself is left unchanged.
				DoQuery(command);
			}
		}


		protected override List<AssessmentActionOutputEmailRecipientGroup_rowdata> ReadRows(IDataReader reader) {
			var result = new List<AssessmentActionOutputEmailRecipientGroup_rowdata>();

			// Ordinals are looked up once, before the loop, and the lookup fails if the result set
			// lacks any of these names, so standardColumns must keep selecting all six columns.
			int columnIndex_id = reader.GetOrdinal("id");
			int columnIndex_recipientGroupFk = reader.GetOrdinal("recipientGroupFk");
			int columnIndex_assessmentActionOutputEmailFk = reader.GetOrdinal("assessmentActionOutputEmailFk");
			int columnIndex_isDeleted = reader.GetOrdinal("isDeleted");
			int columnIndex_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int columnIndex_modSyncState = reader.GetOrdinal("modSyncState");

			var missingForeignKeyFields = new List<Tuple<string, int>>();

			// An empty result set skips the loop and returns an empty list.
			while (reader.Read()) {
				var id = reader.GetGuid(columnIndex_id);
				int modSyncState = reader.GetInt32(columnIndex_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(columnIndex_serverChangeDate).ToInstantFromUtc();
				bool isDeleted = reader.GetBoolean(columnIndex_isDeleted);
				// Only id, modSyncState and serverChangeDate go through the constructor; the
				// remaining fields are assigned after it.
				var row = new AssessmentActionOutputEmailRecipientGroup_rowdata(id, modSyncState, serverChangeDate);
				
				// Both keys are read with GetGuid and no DBNull check, relying on these columns
				// being non-nullable as the insert remarks state.
				row.recipientGroupFk = reader.GetGuid(columnIndex_recipientGroupFk);
				row.assessmentActionOutputEmailFk = reader.GetGuid(columnIndex_assessmentActionOutputEmailFk);
				row.isDeleted = reader.GetBoolean(columnIndex_isDeleted);

				result.Add(row);
			}
			return result;
		}

		protected override string tableName { get { return "[AssessmentActionOutputEmailRecipientGroup]"; } }
		protected override string tableNameAlias { get { return "[aaoerg]"; } }

		/// <summary>
		/// Column list qualified with the [aaoerg] alias; each name here must match an ordinal that
		/// ReadRows looks up.
		/// </summary>
		protected override string standardColumns { get { return " [aaoerg].[id], [aaoerg].[recipientGroupFk], [aaoerg].[assessmentActionOutputEmailFk], [aaoerg].[isDeleted], [aaoerg].[serverChangeDate], [aaoerg].[modSyncState] "; } }


		/// <summary>
		/// Reports to DataAccessBase that this table is soft-deleted, matching the isDeleted column
		/// that insert and update write.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }

	}

} // Silhouette.DataAccess.Domain
