/*
 * Reads and writes rows of the ProgressNoteRevisionSeries table, each linking a progress note
 * revision to a series, along with a copy of that series' own change date. Selects are built from
 * the base class's standard query, driven by the table name, alias and column list at the bottom
 * of the class, and the reader is mapped to rows in ReadRows. Insert and update first stamp the
 * row's serverChangeDate from the injected clock and then send parameterised SQL. The table is
 * declared soft-delete, with an isDeleted column on every row.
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
	internal abstract class ProgressNoteRevisionSeries_dataAccess
		: DataAccessBase<ProgressNoteRevisionSeries_rowdata>
	{
		/// <summary>
		/// Source of serverChangeDate stamps; a supplied clock lets callers fix the time, and
		/// otherwise SystemClock.Instance is used.
		/// </summary>
		private readonly IClock clock;

		public IList<ProgressNoteRevisionSeries_rowdata> SelectByProgressNoteRevision(Guid progressNoteRevisionId)
		{
			// With returnDeletedRows: false only non-deleted links are returned, and the revision
			// id is bound as a parameter.
			var sql = GetStandardSelect(returnDeletedRows: false,
				whereClause: "progressNoteRevisionFk = @progressNoteRevisionId");

			using (var cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@progressNoteRevisionId", DbType.Guid, progressNoteRevisionId);
				return doSelectQuery(cmd);
			}
		}

		public ProgressNoteRevisionSeries_dataAccess(IDataAccess dataAccess, IClock clock = null)
			: base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(ProgressNoteRevisionSeries_rowdata row)
		{
			// The row's own serverChangeDate is replaced here, so the caller's object ends up
			// matching the value stored in the table.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is not inserted, so its initial value comes from the table, not from
			// the row.
			var sql = "insert [ProgressNoteRevisionSeries] (id, [progressNoteRevisionFk], [seriesFk], [seriesServerChangeDate], [serverChangeDate], [isDeleted]) values(@id, @progressNoteRevisionFk, @seriesFk, @seriesServerChangeDate, @serverChangeDate, @isDeleted)";
			using (var cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@progressNoteRevisionFk", DbType.Guid, nullForNothing(row.progressNoteRevisionFk));
				cmd.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
				// seriesServerChangeDate is sent exactly as the row holds it; only
				// serverChangeDate is set from the clock in this method.
				cmd.AddParameterWithValue("@seriesServerChangeDate", DbType.DateTime, nullForNothing(row.seriesServerChangeDate));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

		public void update(ProgressNoteRevisionSeries_rowdata row)
		{
			// Each update refreshes serverChangeDate, even when none of the link's other values
			// have changed.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			var sql = "update [ProgressNoteRevisionSeries] set [progressNoteRevisionFk] = @progressNoteRevisionFk, [seriesFk] = @seriesFk, [seriesServerChangeDate] = @seriesServerChangeDate, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			using (var cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@progressNoteRevisionFk", DbType.Guid, nullForNothing(row.progressNoteRevisionFk));
				cmd.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
				cmd.AddParameterWithValue("@seriesServerChangeDate", DbType.DateTime, nullForNothing(row.seriesServerChangeDate));
				// Collapses the sync state to two values: 2 is written back as 2, and anything
				// else, such as 0 or 3, is written as 1.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

		protected override List<ProgressNoteRevisionSeries_rowdata> ReadRows(IDataReader reader)
		{
			var results = new List<ProgressNoteRevisionSeries_rowdata>();
			// Ordinals are resolved a single time up front, so the loop reads each column by
			// position.
			var id = reader.GetOrdinal("id");
			var progressNoteRevisionFk = reader.GetOrdinal("progressNoteRevisionFk");
			var seriesFk = reader.GetOrdinal("seriesFk");
			var seriesServerChangeDate = reader.GetOrdinal("seriesServerChangeDate");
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
				// Only id, modSyncState and serverChangeDate go through the constructor; the
				// foreign keys, seriesServerChangeDate and isDeleted are set after it.
				var row = new ProgressNoteRevisionSeries_rowdata(id__, modSyncState__, serverChangeDate__);
				row.progressNoteRevisionFk = reader.GetGuid(progressNoteRevisionFk);
				row.seriesFk = reader.GetGuid(seriesFk);
				// This column is read with GetDateTimeUtc, while serverChangeDate is converted to
				// an Instant by DateHelper.ToInstantFromUtc.
				row.seriesServerChangeDate = reader.GetDateTimeUtc(seriesServerChangeDate);
				row.isDeleted = reader.GetBoolean(isDeleted);
				results.Add(row);
			}
			return results;
		}

		override protected string tableName { get { return "[ProgressNoteRevisionSeries]"; } }
		override protected string tableNameAlias { get { return "[pnrs]"; } }
		/// <summary>
		/// The [pnrs] prefix on each column has to match tableNameAlias, and the columns are listed
		/// in the order that ReadRows looks them up.
		/// </summary>
		override protected string standardColumns { get { return " [pnrs].[id], [pnrs].[progressNoteRevisionFk], [pnrs].[seriesFk], [pnrs].[seriesServerChangeDate], [pnrs].[modSyncState], [pnrs].[serverChangeDate], [pnrs].[isDeleted] "; } }
		override protected bool isSoftDelete { get { return true; } }
	}
}
