/*
 * Reads and writes rows of the [WoundState] table through DataAccessBase, and on reading also
 * derives each row's CreationDate from its stored offset date and time zone id. insert and update
 * stamp serverChangeDate from the clock, then bind all columns, including the DateTimeOffset date
 * and the timeZoneId string, as named parameters for DoQuery. ReadRows resolves column ordinals
 * once, fills each row and then calls ReadAdditionalProperties, which needs date and timeZoneId
 * already set. The clock and time zone provider chosen at construction stay fixed for the
 * instance's life.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Silhouette.DataAccess.Extensions;
using NodaTime;

using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Row = Silhouette.DataAccess.Domain.RowClasses.WoundState_rowdata;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Manages accessing the database to query rows of type WoundState_rowdata
	/// </summary>
    internal abstract class WoundState_dataAccess : DataAccessBase<Row>
    {
		/// <summary>
		/// Resolves timeZoneId strings when CreationDate is derived; set to Tzdb by the
		/// two-argument constructor and possibly replaced by the three-argument one.
		/// </summary>
		private readonly IDateTimeZoneProvider timeZoneProvider;
        private readonly IClock clock;

		/// <summary>
		/// Chains to the two-argument constructor, which sets the clock (null meaning the system
		/// clock) and Tzdb, then replaces the provider with the given one; a null provider throws
		/// ArgumentNullException rather than falling back to Tzdb.
		/// </summary>
		public WoundState_dataAccess(IDataAccess dataAccess, IDateTimeZoneProvider timeZoneProvider, IClock clock) : this(dataAccess, clock)
		{
			this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException("timeZoneProvider");
		}

        /// <summary>
        /// The clock is injectable for tests and falls back to the system clock; the time zone
        /// provider is the Tzdb one.
        /// </summary>
        public WoundState_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
            this.timeZoneProvider = DateTimeZoneProviders.Tzdb;
        }

		/// <summary>
		/// Inserts a new row, first overwriting row.serverChangeDate with the current instant
		/// truncated to centiseconds so the caller holds the stored value; modSyncState is not
		/// written.
		/// </summary>
		public void insert(Row row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			string statement = "insert [WoundState] (id, [attributeLookupFk], [woundFk], [seriesFk], [timeZoneId], [date], [isDeleted], [serverChangeDate], [lastCentralChangeDate], [assessmentTypeVersionFk]) values(@id, @attributeLookupFk, @woundFk, @seriesFk, @timeZoneId, @date, @isDeleted, @serverChangeDate, @lastCentralChangeDate, @assessmentTypeVersionFk)";

			using (IDbCommand cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@attributeLookupFk", DbType.Guid, nullForNothing(row.attributeLookupFk));
				cmd.AddParameterWithValue("@woundFk", DbType.Guid, nullForNothing(row.woundFk));
				cmd.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
				cmd.AddParameterWithValue("@timeZoneId", DbType.String, nullForNothing(row.timeZoneId));
				// The date travels as DbType.DateTimeOffset with its offset, while timeZoneId is
				// stored beside it as a separate string.
				cmd.AddParameterWithValue("@date", DbType.DateTimeOffset, nullForNothing(row.date));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// lastCentralChangeDate is sent as the row holds it, unlike serverChangeDate,
				// which is converted from the clock instant to a UTC DateTime.
				cmd.AddParameterWithValue("@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate));
				cmd.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));

				DoQuery(cmd);
			}
		}

		/// <summary>
		/// Rewrites every non-key column of the row whose id matches, refreshing serverChangeDate
		/// on the caller's object first.
		/// </summary>
		public void update(Row row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			string statement = "update [WoundState] set [attributeLookupFk] = @attributeLookupFk, [woundFk] = @woundFk, [seriesFk] = @seriesFk, [timeZoneId] = @timeZoneId, [date] = @date, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [lastCentralChangeDate] = @lastCentralChangeDate, [assessmentTypeVersionFk] = @assessmentTypeVersionFk  where id = @id";

			using (IDbCommand cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@attributeLookupFk", DbType.Guid, nullForNothing(row.attributeLookupFk));
				cmd.AddParameterWithValue("@woundFk", DbType.Guid, nullForNothing(row.woundFk));
				cmd.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
				cmd.AddParameterWithValue("@timeZoneId", DbType.String, nullForNothing(row.timeZoneId));
				cmd.AddParameterWithValue("@date", DbType.DateTimeOffset, nullForNothing(row.date));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Any modSyncState other than 2 is written as 1; for example 2 stays 2, while 0
				// becomes 1.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate));
				cmd.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));

				DoQuery(cmd);
			}
		}		protected override List<Row> ReadRows(IDataReader reader)
		{
			var rows = new List<Row>();
			// All eleven ordinals are resolved by name before the loop; a result set lacking one
			// of these columns fails here, before any row is read.
			int id_ordinal = reader.GetOrdinal("id");
			int attributeLookupFk_ordinal = reader.GetOrdinal("attributeLookupFk");
			int woundFk_ordinal = reader.GetOrdinal("woundFk");
			int seriesFk_ordinal = reader.GetOrdinal("seriesFk");
			int timeZoneId_ordinal = reader.GetOrdinal("timeZoneId");
			int date_ordinal = reader.GetOrdinal("date");
			int isDeleted_ordinal = reader.GetOrdinal("isDeleted");
			int modSyncState_ordinal = reader.GetOrdinal("modSyncState");
			int serverChangeDate_ordinal = reader.GetOrdinal("serverChangeDate");
			int lastCentralChangeDate_ordinal = reader.GetOrdinal("lastCentralChangeDate");
			int assessmentTypeVersionFk_ordinal = reader.GetOrdinal("assessmentTypeVersionFk");					var ordinalList = new List<Tuple<string, int>>();

			while(reader.Read())
			{
				Guid id = reader.GetGuid(id_ordinal);
				int modSyncState = reader.GetInt32(modSyncState_ordinal);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_ordinal));
				bool deleted = reader.GetBoolean(isDeleted_ordinal);
				// The constructor receives only id, modSyncState and serverChangeDate; the other
				// columns are assigned below.
				var row = new Row(id, modSyncState, serverChangeDate);

				row.attributeLookupFk = reader.GetGuid(attributeLookupFk_ordinal);
				row.woundFk = reader.GetGuid(woundFk_ordinal);
				// seriesFk is the only column checked for DBNull, mapping it to a null property;
				// the others are read directly.
				if (reader.IsDBNull(seriesFk_ordinal)) { row.seriesFk = null; } else { row.seriesFk = reader.GetGuid(seriesFk_ordinal); }
				row.timeZoneId = reader.GetString(timeZoneId_ordinal);
				row.date = reader.GetDateTimeOffset(date_ordinal);
				row.isDeleted = reader.GetBoolean(isDeleted_ordinal);
				// lastCentralChangeDate goes through the GetDateTimeUtc reader extension, whereas
				// serverChangeDate above is converted with DateHelper.ToInstantFromUtc.
				row.lastCentralChangeDate = reader.GetDateTimeUtc(lastCentralChangeDate_ordinal);
				row.assessmentTypeVersionFk = reader.GetGuid(assessmentTypeVersionFk_ordinal);
				// Has to run after date and timeZoneId are assigned, because CreationDate is
				// computed from those two properties.
				ReadAdditionalProperties(reader, row, ordinalList);
				rows.Add(row);
			}

			return rows;
		}

		/// <summary>
		/// Derives CreationDate from the stored offset date and its time zone id. It uses
		/// timeZoneProvider: the one given to the three-argument constructor, else the Tzdb one.
		/// </summary>
		private void ReadAdditionalProperties(IDataReader reader, Row row, List<Tuple<string, int>> ordinalList)
		{
			// Reads only the row's date and timeZoneId; the reader and ordinalList arguments are
			// not used here.
			row.CreationDate = DateHelper.FromDatabase(timeZoneProvider, row.date, row.timeZoneId);
		}

		#region Table-specific implementation

		protected override string tableName
		{
			get { return "[WoundState]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[ws]"; }
		}

		protected override string standardColumns
		{
			// Lists the same eleven columns ReadRows resolves, qualified with the [ws] alias from
			// tableNameAlias.
			get { return " [ws].[id], [ws].[attributeLookupFk], [ws].[woundFk], [ws].[seriesFk], [ws].[timeZoneId], [ws].[date], [ws].[isDeleted], [ws].[modSyncState], [ws].[serverChangeDate], [ws].[lastCentralChangeDate], [ws].[assessmentTypeVersionFk] "; }
		}

		protected override bool isSoftDelete
		{
			// The table carries the isDeleted flag that insert, update and ReadRows all handle,
			// matching the true reported here.
			get { return true; }
		}

		#endregion
	}
}
