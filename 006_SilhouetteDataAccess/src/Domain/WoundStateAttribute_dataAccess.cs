/*
 * Reads and writes rows of the [WoundStateAttribute] table on top of DataAccessBase, whose
 * GetCommand and DoQuery run the statements built here. insert and update each stamp the row's
 * serverChangeDate from the injected clock, bind every column as a named parameter and execute;
 * only update writes modSyncState. ReadRows turns a result set into row objects, and the table
 * properties give the name, the [wsa] alias and the column list matching what ReadRows reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Silhouette.DataAccess.Extensions;
using NodaTime;

using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Row = Silhouette.DataAccess.Domain.RowClasses.WoundStateAttribute_rowdata;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Manages accessing the database to query rows of type WoundStateAttribute_rowdata
	/// </summary>
    internal abstract class WoundStateAttribute_dataAccess : DataAccessBase<Row>
    {
        /// <summary>
        /// Source of the serverChangeDate stamp used by insert and update; a null constructor
        /// argument selects SystemClock.Instance, so tests can pass a fixed clock.
        /// </summary>
        private readonly IClock clock;

        public WoundStateAttribute_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

		/// <summary>
		/// Adds a new row; the caller's row object keeps the serverChangeDate that was written,
		/// truncated to centiseconds, so it matches the stored value.
		/// </summary>
		public void insert(Row row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			string statement = "insert [WoundStateAttribute] (id, [isDeleted], [serverChangeDate], [value], [attributeTypeFk], [woundStateFk]) values(@id, @isDeleted, @serverChangeDate, @value, @attributeTypeFk, @woundStateFk)";

			using (IDbCommand cmd = GetCommand(statement))
			{
				// Parameters are bound by name, so their order need not follow the column list; id
				// and serverChangeDate are bound directly, the other values through
				// nullForNothing.
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
				cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
				cmd.AddParameterWithValue("@woundStateFk", DbType.Guid, nullForNothing(row.woundStateFk));

				DoQuery(cmd);
			}
		}

		/// <summary>
		/// Overwrites every non-key column of the row whose id matches; an id with no stored row
		/// makes the statement change nothing.
		/// </summary>
		public void update(Row row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			string statement = "update [WoundStateAttribute] set [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [value] = @value, [attributeTypeFk] = @attributeTypeFk, [woundStateFk] = @woundStateFk  where id = @id";

			using (IDbCommand cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Any modSyncState other than 2 is stored as 1: 2 stays 2, while 0 or 3 both
				// become 1.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
				cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
				cmd.AddParameterWithValue("@woundStateFk", DbType.Guid, nullForNothing(row.woundStateFk));

				DoQuery(cmd);
			}
		}		protected override List<Row> ReadRows(IDataReader reader)
		{
			var rows = new List<Row>();
			// Column positions are resolved once by name before the loop, so each row is read by
			// index; a result set missing any of these columns fails here, before any row is read.
			int id_ordinal = reader.GetOrdinal("id");
			int isDeleted_ordinal = reader.GetOrdinal("isDeleted");
			int modSyncState_ordinal = reader.GetOrdinal("modSyncState");
			int serverChangeDate_ordinal = reader.GetOrdinal("serverChangeDate");
			int value_ordinal = reader.GetOrdinal("value");
			int attributeTypeFk_ordinal = reader.GetOrdinal("attributeTypeFk");
			int woundStateFk_ordinal = reader.GetOrdinal("woundStateFk");					var ordinalList = new List<Tuple<string, int>>();

			while(reader.Read())
			{
				Guid id = reader.GetGuid(id_ordinal);
				int modSyncState = reader.GetInt32(modSyncState_ordinal);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_ordinal));
				bool deleted = reader.GetBoolean(isDeleted_ordinal);
				// The constructor takes only id, modSyncState and serverChangeDate; the remaining
				// properties are assigned afterwards, each read without a DBNull check.
				var row = new Row(id, modSyncState, serverChangeDate);

				row.isDeleted = reader.GetBoolean(isDeleted_ordinal);
				row.value = reader.GetString(value_ordinal);
				row.attributeTypeFk = reader.GetGuid(attributeTypeFk_ordinal);
				row.woundStateFk = reader.GetGuid(woundStateFk_ordinal);
				
				rows.Add(row);
			}

			return rows;
		}

		#region Table-specific implementation

		protected override string tableName
		{
			get { return "[WoundStateAttribute]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[wsa]"; }
		}

		protected override string standardColumns
		{
			// Names the same seven columns ReadRows resolves, each qualified with the [wsa] alias
			// from tableNameAlias.
			get { return " [wsa].[id], [wsa].[isDeleted], [wsa].[modSyncState], [wsa].[serverChangeDate], [wsa].[value], [wsa].[attributeTypeFk], [wsa].[woundStateFk] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}

		#endregion
	}
}
