/*
 * Reads and writes rows of the [WoundStateDisplay] table through DataAccessBase, following the
 * same pattern as the other table classes here. insert and update stamp serverChangeDate from the
 * injected clock before binding parameters and running the statement through DoQuery. ReadRows
 * maps each result row to a row object, and the overridden properties give the table name, the
 * [wsd] alias and the six columns that ReadRows expects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Extensions;
using NodaTime;

using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Row = Silhouette.DataAccess.Domain.RowClasses.WoundStateDisplay_rowdata;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Manages accessing the database to query rows of type WoundStateDisplay_rowdata
	/// </summary>
    internal abstract class WoundStateDisplay_dataAccess : DataAccessBase<Row>
    {
        /// <summary>
        /// Supplies the current instant for serverChangeDate; null in the constructor means
        /// SystemClock.Instance.
        /// </summary>
        private readonly IClock clock;

        public WoundStateDisplay_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

		/// <summary>
		/// Inserts a new row after overwriting row.serverChangeDate with the current instant
		/// truncated to centiseconds; modSyncState is not among the inserted columns.
		/// </summary>
		public void insert(Row row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			string statement = "insert [WoundStateDisplay] (id, [attributeLookupFk], [isActive], [isDeleted], [serverChangeDate]) values(@id, @attributeLookupFk, @isActive, @isDeleted, @serverChangeDate)";

			using (IDbCommand cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@attributeLookupFk", DbType.Guid, nullForNothing(row.attributeLookupFk));
				cmd.AddParameterWithValue("@isActive", DbType.Boolean, nullForNothing(row.isActive));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

				DoQuery(cmd);
			}
		}

		/// <summary>
		/// Rewrites attributeLookupFk, isActive, isDeleted, modSyncState and serverChangeDate for
		/// the row with the given id, refreshing serverChangeDate on the caller's object first.
		/// </summary>
		public void update(Row row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			string statement = "update [WoundStateDisplay] set [attributeLookupFk] = @attributeLookupFk, [isActive] = @isActive, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";

			using (IDbCommand cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@attributeLookupFk", DbType.Guid, nullForNothing(row.attributeLookupFk));
				cmd.AddParameterWithValue("@isActive", DbType.Boolean, nullForNothing(row.isActive));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Values other than 2 collapse to 1, so a row at 2 stays at 2 and one at 0 is
				// written as 1.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

				DoQuery(cmd);
			}
		}		protected override List<Row> ReadRows(IDataReader reader)
		{
			var rows = new List<Row>();
			// Ordinals are taken once up front; the loop below reads by these positions, so the
			// query must return every named column.
			int id_ordinal = reader.GetOrdinal("id");
			int attributeLookupFk_ordinal = reader.GetOrdinal("attributeLookupFk");
			int isActive_ordinal = reader.GetOrdinal("isActive");
			int isDeleted_ordinal = reader.GetOrdinal("isDeleted");
			int modSyncState_ordinal = reader.GetOrdinal("modSyncState");
			int serverChangeDate_ordinal = reader.GetOrdinal("serverChangeDate");					var ordinalList = new List<Tuple<string, int>>();

			while(reader.Read())
			{
				Guid id = reader.GetGuid(id_ordinal);
				int modSyncState = reader.GetInt32(modSyncState_ordinal);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_ordinal));
				bool deleted = reader.GetBoolean(isDeleted_ordinal);
				// Only id, modSyncState and serverChangeDate go through the constructor;
				// attributeLookupFk, isActive and isDeleted are set afterwards, none checked for
				// DBNull.
				var row = new Row(id, modSyncState, serverChangeDate);

				row.attributeLookupFk = reader.GetGuid(attributeLookupFk_ordinal);
				row.isActive = reader.GetBoolean(isActive_ordinal);
				row.isDeleted = reader.GetBoolean(isDeleted_ordinal);
				
				rows.Add(row);
			}

			return rows;
		}

		#region Table-specific implementation

		protected override string tableName
		{
			get { return "[WoundStateDisplay]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[wsd]"; }
		}

		protected override string standardColumns
		{
			// Matches the six columns resolved in ReadRows, each prefixed with the [wsd] alias.
			get { return " [wsd].[id], [wsd].[attributeLookupFk], [wsd].[isActive], [wsd].[isDeleted], [wsd].[modSyncState], [wsd].[serverChangeDate] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}

		#endregion
	}
}
