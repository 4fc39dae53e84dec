/*
 * Reads and writes rows of the WoundGraphStaffUserList table, which holds, for each staff user and
 * wound graph, an order index and a set of visibility flags. insert and update take a stamp from
 * the injected clock and store it on the row before building the command. update also sets the
 * sync state: anything other than New becomes Changed. ReadRows overrides the base mapper for this
 * table. The tableName, tableNameAlias and standardColumns overrides give the base class the
 * table, its [wgsul] alias and the fourteen columns that ReadRows expects.
 */
namespace Silhouette.DataAccess.Domain
{
	using System;
	using System.Data;
	using System.Collections.Generic;
	using Silhouette.DataAccess.Framework;
	using NodaTime;
	using Silhouette.DataAccess.Extensions;

	/// <summary>
	/// # であり、 $ ではない列は自動生成されないデータアクセスです。
	/// </summary>
	internal abstract class WoundGraphStaffUserList_dataAccess : DataAccessBase<RowClasses.WoundGraphStaffUserList_rowdata>
	{
		/// <summary>
		/// Clock that supplies serverChangeDate for both write methods. Passing a fixed IClock
		/// makes the stamps predictable.
		/// </summary>
		private readonly IClock clock;

		/// <summary>
		/// The dataAccess handle goes to DataAccessBase. When no clock is given,
		/// SystemClock.Instance is used.
		/// </summary>
		public WoundGraphStaffUserList_dataAccess(IDataAccess dataAccess, IClock clock = null)
			: base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Adds one row with the thirteen listed columns. modSyncState is not among them.
		/// </summary>
		public void insert(RowClasses.WoundGraphStaffUserList_rowdata row)
		{
			// This replaces any serverChangeDate the caller set, before the parameters are built,
			// so the row object and the database hold the same stamp after the call. A whole
			// hundredth of a second is exactly three of the datetime column's 1/300-second ticks,
			// so a stamp in whole hundredths reads back equal.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			var txtSQL_WoundGraphStaffUserList_1 = "insert [WoundGraphStaffUserList] (id, [woundGraphFk], [staffUserFk], [orderIndex], [isAreaVisible], [isMeanDepthVisible], [isMaxDepthVisible], [isVolumeVisible], [isPerimeterVisible], [isDeleted], [serverChangeDate], [isAreaReductionVisible], [isGestationalAgeCorrected]) values(@id, @woundGraphFk, @staffUserFk, @orderIndex, @isAreaVisible, @isMeanDepthVisible, @isMaxDepthVisible, @isVolumeVisible, @isPerimeterVisible, @isDeleted, @serverChangeDate, @isAreaReductionVisible, @isGestationalAgeCorrected)";
			// The base class builds the command from the SQL text, and the using block disposes it
			// whether DoQuery returns or throws.
			using (var commandWoundGraphStaffUserList_1 = GetCommand(txtSQL_WoundGraphStaffUserList_1))
			{
				// id is the only value here not passed through nullForNothing.
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@id", DbType.Guid, row.id);
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@woundGraphFk", DbType.Guid, nullForNothing(row.woundGraphFk));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isAreaVisible", DbType.Boolean, nullForNothing(row.isAreaVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isMeanDepthVisible", DbType.Boolean, nullForNothing(row.isMeanDepthVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isMaxDepthVisible", DbType.Boolean, nullForNothing(row.isMaxDepthVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isVolumeVisible", DbType.Boolean, nullForNothing(row.isVolumeVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isPerimeterVisible", DbType.Boolean, nullForNothing(row.isPerimeterVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// The stamp is sent as a UTC DateTime. ReadRows converts it back with
				// DateHelper.ToInstantFromUtc.
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@serverChangeDate", DbType.DateTime, nullForNothing(row.serverChangeDate.ToDateTimeUtc()));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isAreaReductionVisible", DbType.Boolean, nullForNothing(row.isAreaReductionVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isGestationalAgeCorrected", DbType.Boolean, nullForNothing(row.isGestationalAgeCorrected));
				DoQuery(commandWoundGraphStaffUserList_1);
			}
		}

		/// <summary>
		/// Rewrites every listed column of the row whose id matches, including isDeleted, which is
		/// how this soft-deleting table marks a row as removed.
		/// </summary>
		public void update(RowClasses.WoundGraphStaffUserList_rowdata row)
		{
			// Restamps the row just as insert does, so each update replaces serverChangeDate with
			// the clock's current time.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			// id appears only in the where clause, so the key itself is never rewritten.
			var txtSQL_WoundGraphStaffUserList_1 = "update [WoundGraphStaffUserList] set [woundGraphFk] = @woundGraphFk, [staffUserFk] = @staffUserFk, [orderIndex] = @orderIndex, [isAreaVisible] = @isAreaVisible, [isMeanDepthVisible] = @isMeanDepthVisible, [isMaxDepthVisible] = @isMaxDepthVisible, [isVolumeVisible] = @isVolumeVisible, [isPerimeterVisible] = @isPerimeterVisible, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isAreaReductionVisible] = @isAreaReductionVisible, [isGestationalAgeCorrected] = @isGestationalAgeCorrected  where id = @id";
			using (var commandWoundGraphStaffUserList_1 = GetCommand(txtSQL_WoundGraphStaffUserList_1))
			{
				// The parameter list mirrors the SET clause, plus @id for the where clause. A
				// column added to one must be added to the other.
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@id", DbType.Guid, row.id);
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@woundGraphFk", DbType.Guid, nullForNothing(row.woundGraphFk));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isAreaVisible", DbType.Boolean, nullForNothing(row.isAreaVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isMeanDepthVisible", DbType.Boolean, nullForNothing(row.isMeanDepthVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isMaxDepthVisible", DbType.Boolean, nullForNothing(row.isMaxDepthVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isVolumeVisible", DbType.Boolean, nullForNothing(row.isVolumeVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isPerimeterVisible", DbType.Boolean, nullForNothing(row.isPerimeterVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// A row still New stays New. Any other state, including one already synced, is
				// written as Changed, so the next sync picks up this change.
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@serverChangeDate", DbType.DateTime, nullForNothing(row.serverChangeDate.ToDateTimeUtc()));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isAreaReductionVisible", DbType.Boolean, nullForNothing(row.isAreaReductionVisible));
				commandWoundGraphStaffUserList_1.AddParameterWithValue("@isGestationalAgeCorrected", DbType.Boolean, nullForNothing(row.isGestationalAgeCorrected));
				// The command runs only after all fourteen parameters are bound. The using block
				// disposes it afterwards.
				DoQuery(commandWoundGraphStaffUserList_1);
			}
		}

		/// <summary>
		/// ---If you want to select any other table into the WoundGraphStaffUserList_rowdata rows, put this function into a 
		///---partial (e.g. in your partial cs file) and also delete the '#' in the first column for the select in your partial Sql file.
		///
		/// </summary>
		protected override List<RowClasses.WoundGraphStaffUserList_rowdata> ReadRows(IDataReader reader)
		{
			// Builds one row object per record, in the order the reader returns them. A result
			// with the right columns but no records gives an empty list.
			List<RowClasses.WoundGraphStaffUserList_rowdata> instances = new List<RowClasses.WoundGraphStaffUserList_rowdata>();

			// Each ordinal is resolved once by name before the loop. A result that lacks any of
			// the fourteen columns fails at GetOrdinal before any record is read.
			int indexWoundGraphStaffUserList_id = reader.GetOrdinal("id");
			int indexWoundGraphStaffUserList_woundGraphFk = reader.GetOrdinal("woundGraphFk");
			int indexWoundGraphStaffUserList_staffUserFk = reader.GetOrdinal("staffUserFk");
			int indexWoundGraphStaffUserList_orderIndex = reader.GetOrdinal("orderIndex");
			int indexWoundGraphStaffUserList_isAreaVisible = reader.GetOrdinal("isAreaVisible");
			int indexWoundGraphStaffUserList_isMeanDepthVisible = reader.GetOrdinal("isMeanDepthVisible");
			int indexWoundGraphStaffUserList_isMaxDepthVisible = reader.GetOrdinal("isMaxDepthVisible");
			int indexWoundGraphStaffUserList_isVolumeVisible = reader.GetOrdinal("isVolumeVisible");
			int indexWoundGraphStaffUserList_isPerimeterVisible = reader.GetOrdinal("isPerimeterVisible");
			int indexWoundGraphStaffUserList_isDeleted = reader.GetOrdinal("isDeleted");
			int indexWoundGraphStaffUserList_modSyncState = reader.GetOrdinal("modSyncState");
			int indexWoundGraphStaffUserList_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int indexWoundGraphStaffUserList_isAreaReductionVisible = reader.GetOrdinal("isAreaReductionVisible");
			int indexWoundGraphStaffUserList_isGestationalAgeCorrected = reader.GetOrdinal("isGestationalAgeCorrected");

			List<Tuple<string, int>> columnMappings = new List<Tuple<string, int>>();

			// Read advances the reader one record at a time and returns false after the last one,
			// which ends the loop.
			while (reader.Read())
			{
				// id, modSyncState and serverChangeDate are read first because the row constructor
				// takes them. The initializer below sets the other fields.
				var id = reader.GetGuid(indexWoundGraphStaffUserList_id);
				var modSyncState = reader.GetInt32(indexWoundGraphStaffUserList_modSyncState);
				// serverChangeDate is read back as UTC, which reverses the ToDateTimeUtc used on
				// write.
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(indexWoundGraphStaffUserList_serverChangeDate));
				var isDeleted = reader.GetBoolean(indexWoundGraphStaffUserList_isDeleted);

				// A NULL woundGraphFk is read as Guid.Empty. staffUserFk may be NULL and is mapped to
				// a null Guid?. A NULL isGestationalAgeCorrected is read as false, since that column
				// is the nullable bit added to the table.
				RowClasses.WoundGraphStaffUserList_rowdata instance =
					new RowClasses.WoundGraphStaffUserList_rowdata(
						id
					 ,	modSyncState
					, serverChangeDate) { woundGraphFk = reader.IsDBNull(indexWoundGraphStaffUserList_woundGraphFk) ? Guid.Empty : reader.GetGuid(indexWoundGraphStaffUserList_woundGraphFk), staffUserFk = reader.IsDBNull(indexWoundGraphStaffUserList_staffUserFk) ? null : new Nullable<Guid>(reader.GetGuid(indexWoundGraphStaffUserList_staffUserFk)), orderIndex = reader.GetInt32(indexWoundGraphStaffUserList_orderIndex), isAreaVisible = reader.GetBoolean(indexWoundGraphStaffUserList_isAreaVisible), isMeanDepthVisible = reader.GetBoolean(indexWoundGraphStaffUserList_isMeanDepthVisible), isMaxDepthVisible = reader.GetBoolean(indexWoundGraphStaffUserList_isMaxDepthVisible), isVolumeVisible = reader.GetBoolean(indexWoundGraphStaffUserList_isVolumeVisible), isPerimeterVisible = reader.GetBoolean(indexWoundGraphStaffUserList_isPerimeterVisible), isDeleted = reader.GetBoolean(indexWoundGraphStaffUserList_isDeleted), isAreaReductionVisible = reader.GetBoolean(indexWoundGraphStaffUserList_isAreaReductionVisible), isGestationalAgeCorrected = reader.IsDBNull(indexWoundGraphStaffUserList_isGestationalAgeCorrected) ? false : reader.GetBoolean(indexWoundGraphStaffUserList_isGestationalAgeCorrected) };
				instances.Add(instance);
			}

			return instances;
		}

		#region Current Table Definition Status:
		/*
		 (WoundGraphStaffUserList version: 173)
		 CREATE TABLE [dbo].[WoundGraphStaffUserList](
		[id] [uniqueidentifier] NOT NULL,
		[woundGraphFk] [uniqueidentifier] NULL,
		[staffUserFk] [uniqueidentifier] NULL,
		[orderIndex] [int] NOT NULL,
		[isAreaVisible] [bit] NOT NULL,
		[isMeanDepthVisible] [bit] NOT NULL,
		[isMaxDepthVisible] [bit] NOT NULL,
		[isVolumeVisible] [bit] NOT NULL,
		[isPerimeterVisible] [bit] NOT NULL,
		[isDeleted] [bit] NOT NULL,
		[modSyncState] [int] NOT NULL,
		[serverChangeDate] [datetime] NULL,
		[isAreaReductionVisible] [bit] NOT NULL,
		[isGestationalAgeCorrected] [bit] NULL,
	 CONSTRAINT [PK_WoundGraphStaffUserList] PRIMARY KEY NONCLUSTERED 
	(
		[id] ASC
	)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
	) ON [PRIMARY]

	GO
	*/

		#endregion

		protected override string tableName { get { return "[WoundGraphStaffUserList]"; } }
		/// <summary>
		/// Alias under which standardColumns names each column. Any query built from
		/// standardColumns must name the table with this alias.
		/// </summary>
		protected override string tableNameAlias { get { return "[wgsul]"; } }
		/// <summary>
		/// The same fourteen columns, by the same names, that ReadRows looks up, so a select built
		/// on this list satisfies every GetOrdinal call.
		/// </summary>
		protected override string standardColumns { get { return " [wgsul].[id], [wgsul].[woundGraphFk], [wgsul].[staffUserFk], [wgsul].[orderIndex], [wgsul].[isAreaVisible], [wgsul].[isMeanDepthVisible], [wgsul].[isMaxDepthVisible], [wgsul].[isVolumeVisible], [wgsul].[isPerimeterVisible], [wgsul].[isDeleted], [wgsul].[modSyncState], [wgsul].[serverChangeDate], [wgsul].[isAreaReductionVisible], [wgsul].[isGestationalAgeCorrected] "; } }

		/// <summary>
		/// Derived classes must implement this to indicate whether the db operation is a soft or hard delete.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }  
	}  // end of class WoundGraphStaffUserList_dataAccess
}
