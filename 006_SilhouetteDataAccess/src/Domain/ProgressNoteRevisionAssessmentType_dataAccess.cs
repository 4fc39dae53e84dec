/*
 * Reads and writes rows of the ProgressNoteRevisionAssessmentType table, each linking a progress
 * note revision to an assessment type, on top of DataAccessBase. Selects start from the base
 * class's standard query, which uses the table name, alias and column list overridden at the
 * bottom of the class, and the reader is turned into row objects by ReadRows. Insert and update
 * first stamp serverChangeDate on the caller's row from the injected clock and then bind every
 * column as a parameter. The table is declared soft-delete, and each row carries an isDeleted
 * flag.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dapper;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;

namespace Silhouette.DataAccess.Domain
{
	internal abstract class ProgressNoteRevisionAssessmentType_dataAccess
		: DataAccessBase<ProgressNoteRevisionAssessmentType_rowdata>
	{
		/// <summary>
		/// Supplies the serverChangeDate stamps; a caller can inject a fixed clock, otherwise
		/// SystemClock.Instance is used.
		/// </summary>
		private readonly IClock clock;

		public IList<ProgressNoteRevisionAssessmentType_rowdata> SelectByProgressNoteRevision(Guid progressNoteRevisionId)
		{
			// Passing returnDeletedRows: false excludes soft-deleted links, and the revision id is
			// bound as a parameter rather than concatenated into the where clause.
			var sql = GetStandardSelect(returnDeletedRows: false,
				whereClause: "progressNoteRevisionFk = @progressNoteRevisionId");

			using (var cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@progressNoteRevisionId", DbType.Guid, progressNoteRevisionId);
				return doSelectQuery(cmd);
			}
		}

		public ProgressNoteRevisionAssessmentType_dataAccess(IDataAccess dataAccess, IClock clock = null)
			: base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(ProgressNoteRevisionAssessmentType_rowdata row)
		{
			// The truncated stamp is written back to the row before the SQL runs, so after the
			// call the caller's object holds the same value that was sent to the database.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// The column list has no modSyncState, so an inserted row gets whatever value the
			// table itself supplies for that column.
			var sql = "insert [ProgressNoteRevisionAssessmentType] (id, [progressNoteRevisionFk], [assessmentTypeFk], [serverChangeDate], [isDeleted]) values(@id, @progressNoteRevisionFk, @assessmentTypeFk, @serverChangeDate, @isDeleted)";
			using (var cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@progressNoteRevisionFk", DbType.Guid, nullForNothing(row.progressNoteRevisionFk));
				cmd.AddParameterWithValue("@assessmentTypeFk", DbType.Guid, nullForNothing(row.assessmentTypeFk));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

		public void update(ProgressNoteRevisionAssessmentType_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			var sql = "update [ProgressNoteRevisionAssessmentType] set [progressNoteRevisionFk] = @progressNoteRevisionFk, [assessmentTypeFk] = @assessmentTypeFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			using (var cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@progressNoteRevisionFk", DbType.Guid, nullForNothing(row.progressNoteRevisionFk));
				cmd.AddParameterWithValue("@assessmentTypeFk", DbType.Guid, nullForNothing(row.assessmentTypeFk));
				// Only the value 2 is kept, and any other value is written as 1: a row read with
				// modSyncState 0 is saved with 1, and one read with 2 is saved with 2.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

		protected override List<ProgressNoteRevisionAssessmentType_rowdata> ReadRows(IDataReader reader)
		{
			var results = new List<ProgressNoteRevisionAssessmentType_rowdata>();
			// Column ordinals are looked up once before the loop, so every row is read by index
			// instead of by name.
			var id = reader.GetOrdinal("id");
			var progressNoteRevisionFk = reader.GetOrdinal("progressNoteRevisionFk");
			var assessmentTypeFk = reader.GetOrdinal("assessmentTypeFk");
			var modSyncState = reader.GetOrdinal("modSyncState");
			var serverChangeDate = reader.GetOrdinal("serverChangeDate");
			var isDeleted = reader.GetOrdinal("isDeleted");
			var foreignKeyViolations = new List<Tuple<string,int>>();
			while (reader.Read())
			{
				var id__ = reader.GetGuid(id);
				var modSyncState__ = reader.GetInt32(modSyncState);
				var serverChangeDate__ = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate));
				var isDeleted__ = reader.GetBoolean(isDeleted);
				// The constructor takes only id, modSyncState and serverChangeDate; the foreign
				// keys and the deleted flag are assigned on the row afterwards.
				var row = new ProgressNoteRevisionAssessmentType_rowdata(id__, modSyncState__, serverChangeDate__);
				row.progressNoteRevisionFk = reader.GetGuid(progressNoteRevisionFk);
				row.assessmentTypeFk = reader.GetGuid(assessmentTypeFk);
				row.isDeleted = reader.GetBoolean(isDeleted);
				results.Add(row);
			}
			return results;
		}

		override protected string tableName { get { return "[ProgressNoteRevisionAssessmentType]"; } }
		override protected string tableNameAlias { get { return "[pnrat]"; } }
		/// <summary>
		/// Every column is prefixed with the alias returned by tableNameAlias, so changing either
		/// one means changing the other as well.
		/// </summary>
		override protected string standardColumns { get { return " [pnrat].[id], [pnrat].[progressNoteRevisionFk], [pnrat].[assessmentTypeFk], [pnrat].[modSyncState], [pnrat].[serverChangeDate], [pnrat].[isDeleted] "; } }
		override protected bool isSoftDelete { get { return true; } }
	}
}
