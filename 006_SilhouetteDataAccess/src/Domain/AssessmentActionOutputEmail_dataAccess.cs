/*
 * Reads and writes rows of the AssessmentActionOutputEmail table. Each row ties an assessment
 * action to a report-attachment flag and an optional email template file key, and isDeleted marks
 * it as deleted. insert and update stamp serverChangeDate from the clock and send a parameterised
 * statement through DoQuery; update also writes modSyncState. ReadRows maps the columns selected
 * by standardColumns under the [aaoe] alias back into row objects and treats attachReport and
 * emailTemplateFileFk as nullable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;


namespace Silhouette.DataAccess.Domain {

	internal abstract class AssessmentActionOutputEmail_dataAccess : DataAccessBase<AssessmentActionOutputEmail_rowdata> {

		/// <summary>
		/// Supplies the instant that insert and update stamp onto serverChangeDate; a caller can
		/// pass its own clock in place of the system clock.
		/// </summary>
		private readonly IClock clock;

		public AssessmentActionOutputEmail_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			// Without a clock argument, the current system time from SystemClock.Instance is used.
			this.clock = clock ?? SystemClock.Instance;
		}


		/// <remarks> id, [isDeleted], [serverChangeDate] are not nullable in the database, so cannot be null </remarks>
		public void insert(AssessmentActionOutputEmail_rowdata row) {
			// The stamped value is stored on the caller's row first, so the object and the
			// inserted record share the same serverChangeDate.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string statement = "insert [AssessmentActionOutputEmail] (id, [isDeleted], [serverChangeDate], [assessmentActionFk], [attachReport], [emailTemplateFileFk]) values(@id, @isDeleted, @serverChangeDate, @assessmentActionFk, @attachReport, @emailTemplateFileFk)";
			using(IDbCommand command = GetCommand(statement)) {
				// Parameters are bound by name, so their order here need not follow the column
				// order in the insert statement.
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Sent as UTC; ReadRows reads it back with ToInstantFromUtc, so a round trip keeps
				// the same instant.
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@assessmentActionFk", DbType.Guid, nullForNothing(row.assessmentActionFk));
				command.AddParameterWithValue("@attachReport", DbType.Boolean, nullForNothing(row.attachReport));
				command.AddParameterWithValue("@emailTemplateFileFk", DbType.Guid, nullForNothing(row.emailTemplateFileFk));
				DoQuery(command);
			}
		}

		/// <summary>
		/// Replaces all mapped columns of the record whose id equals row.id; if no record has that
		/// id, the statement matches nothing.
		/// </summary>
		public void update(AssessmentActionOutputEmail_rowdata row) {
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string statement = "update [AssessmentActionOutputEmail] set [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [assessmentActionFk] = @assessmentActionFk, [attachReport] = @attachReport, [emailTemplateFileFk] = @emailTemplateFileFk  where id = @id";
			using(IDbCommand command = GetCommand(statement)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// Editing a row at the server means we need to manually change the modSyncState so we can identify the updated rows for synchronization.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@assessmentActionFk", DbType.Guid, nullForNothing(row.assessmentActionFk));
				command.AddParameterWithValue("@attachReport", DbType.Boolean, nullForNothing(row.attachReport));
				command.AddParameterWithValue("@emailTemplateFileFk", DbType.Guid, nullForNothing(row.emailTemplateFileFk));
				// modSyncState was sent as 2 only if the row held 2, and as 1 otherwise, so a row
				// read with 0 is written back with 1; the in-memory row.modSyncState is not
				// changed.
				DoQuery(command);
			}
		}


		protected override List<AssessmentActionOutputEmail_rowdata> ReadRows(IDataReader reader) {
			var result = new List<AssessmentActionOutputEmail_rowdata>();

			// Each ordinal is resolved once, before the loop, and the lookup fails if a name is
			// absent, so standardColumns must keep all seven columns.
			int columnIndex_id = reader.GetOrdinal("id");
			int columnIndex_isDeleted = reader.GetOrdinal("isDeleted");
			int columnIndex_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int columnIndex_modSyncState = reader.GetOrdinal("modSyncState");
			int columnIndex_assessmentActionFk = reader.GetOrdinal("assessmentActionFk");
			int columnIndex_attachReport = reader.GetOrdinal("attachReport");
			int columnIndex_emailTemplateFileFk = reader.GetOrdinal("emailTemplateFileFk");

			var missingForeignKeyFields = new List<Tuple<string, int>>();

			// With no rows, the loop body never runs and an empty list is returned.
			while (reader.Read()) {
				var id = reader.GetGuid(columnIndex_id);
				int modSyncState = reader.GetInt32(columnIndex_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(columnIndex_serverChangeDate).ToInstantFromUtc();
				bool isDeleted = reader.GetBoolean(columnIndex_isDeleted);
				// The constructor takes only id, modSyncState and serverChangeDate; the other
				// fields are filled in afterwards.
				var row = new AssessmentActionOutputEmail_rowdata(id, modSyncState, serverChangeDate);
				
				row.isDeleted = reader.GetBoolean(columnIndex_isDeleted);
				row.assessmentActionFk = reader.GetGuid(columnIndex_assessmentActionFk);
				// A DBNull attachReport becomes null instead of making GetBoolean fail; for
				// example, a record with no attachReport value reads back with attachReport ==
				// null.
				row.attachReport = reader.IsDBNull(columnIndex_attachReport) ? default(bool? ) : reader.GetBoolean(columnIndex_attachReport);
				// emailTemplateFileFk is handled the same way: DBNull maps to a null Guid? rather
				// than to a GetGuid call.
				row.emailTemplateFileFk = reader.IsDBNull(columnIndex_emailTemplateFileFk) ? default(Guid? ) : reader.GetGuid(columnIndex_emailTemplateFileFk);

				result.Add(row);
			}
			return result;
		}

		protected override string tableName { get { return "[AssessmentActionOutputEmail]"; } }
		protected override string tableNameAlias { get { return "[aaoe]"; } }

		/// <summary>
		/// Column list qualified with the [aaoe] alias; every name here must be one that ReadRows
		/// resolves with GetOrdinal.
		/// </summary>
		protected override string standardColumns { get { return " [aaoe].[id], [aaoe].[isDeleted], [aaoe].[serverChangeDate], [aaoe].[modSyncState], [aaoe].[assessmentActionFk], [aaoe].[attachReport], [aaoe].[emailTemplateFileFk] "; } }


		/// <summary>
		/// Marks this table as soft-deleted for DataAccessBase, in line with the isDeleted column
		/// that both insert and update write.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }

	}

} // Silhouette.DataAccess.Domain
