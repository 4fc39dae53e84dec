/*
 * Reads and writes rows of the WoundGraph table: a named, ordered graph with visibility flags and
 * an attribute type key. insert and update stamp serverChangeDate from the injected clock before
 * writing and keep that stamp on the row. update also writes modSyncState, which insert does not
 * touch. ReadRows maps result sets to rows by column name, and the table name, [wg] alias and
 * column list overrides tell the base class how to build its queries. Deletion is soft: the
 * isDeleted flag is written like any other column.
 */
namespace Silhouette.DataAccess.Domain
{
	using System;
	using System.Text;
	using System.Data;
	using System.Collections.Generic;
	using Silhouette.DataAccess.Framework;
	using NodaTime;
	using Silhouette.DataAccess.Extensions;

	/// <summary>
	/// # であり、 $ ではない列は自動生成されないデータアクセスです。
	/// </summary>
	internal abstract class WoundGraph_dataAccess : DataAccessBase<RowClasses.WoundGraph_rowdata>
	{
		/// <summary>
		/// Clock used by both write methods for serverChangeDate. An injected IClock makes the
		/// stamps predictable.
		/// </summary>
		private readonly IClock clock;

		/// <summary>
		/// The dataAccess handle goes to the base class. When no clock is passed,
		/// SystemClock.Instance is used.
		/// </summary>
		public WoundGraph_dataAccess(IDataAccess dataAccess, IClock clock = null)
			: base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Adds one graph with the twelve listed columns. modSyncState is not among them.
		/// </summary>
		public void insert(RowClasses.WoundGraph_rowdata row)
		{
			// Stamping comes first, so the value bound to @serverChangeDate below is the one just
			// stored on the row, and the caller sees it after the call.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			// The column list and the values list must stay in the same order, because values are
			// matched to columns by position.
			var txtSQL_WoundGraph_1 = "insert [WoundGraph] (id, [name], [orderIndex], [isAreaVisible], [isMeanDepthVisible], [isMaxDepthVisible], [isVolumeVisible], [isPerimeterVisible], [isDeleted], [serverChangeDate], [isAreaReductionVisible], [attributeTypeKey]) values(@id, @name, @orderIndex, @isAreaVisible, @isMeanDepthVisible, @isMaxDepthVisible, @isVolumeVisible, @isPerimeterVisible, @isDeleted, @serverChangeDate, @isAreaReductionVisible, @attributeTypeKey)";
			using (var commandWoundGraph_1 = GetCommand(txtSQL_WoundGraph_1))
			{
				// id is bound as given. It is the only value here not passed through
				// nullForNothing.
				commandWoundGraph_1.AddParameterWithValue("@id", DbType.Guid, row.id);
				commandWoundGraph_1.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				commandWoundGraph_1.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
				commandWoundGraph_1.AddParameterWithValue("@isAreaVisible", DbType.Boolean, nullForNothing(row.isAreaVisible));
				commandWoundGraph_1.AddParameterWithValue("@isMeanDepthVisible", DbType.Boolean, nullForNothing(row.isMeanDepthVisible));
				commandWoundGraph_1.AddParameterWithValue("@isMaxDepthVisible", DbType.Boolean, nullForNothing(row.isMaxDepthVisible));
				commandWoundGraph_1.AddParameterWithValue("@isVolumeVisible", DbType.Boolean, nullForNothing(row.isVolumeVisible));
				commandWoundGraph_1.AddParameterWithValue("@isPerimeterVisible", DbType.Boolean, nullForNothing(row.isPerimeterVisible));
				commandWoundGraph_1.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Sent as a UTC DateTime. ReadRows reverses this with DateHelper.ToInstantFromUtc.
				commandWoundGraph_1.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				commandWoundGraph_1.AddParameterWithValue("@isAreaReductionVisible", DbType.Boolean, nullForNothing(row.isAreaReductionVisible));
				// The last parameter fills the last column in the insert list, attributeTypeKey.
				commandWoundGraph_1.AddParameterWithValue("@attributeTypeKey", DbType.Guid, nullForNothing(row.attributeTypeKey));
				DoQuery(commandWoundGraph_1);
			}
		}

		/// <summary>
		/// Rewrites every listed column of the graph whose id matches, including isDeleted, which
		/// is how this soft-deleting table marks a graph as removed.
		/// </summary>
		public void update(RowClasses.WoundGraph_rowdata row)
		{
			// Each update replaces serverChangeDate with the clock's current time, in the same way
			// as insert.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			// id appears only in the where clause, so the key is never rewritten.
			var txtSQL_WoundGraph_1 = "update [WoundGraph] set [name] = @name, [orderIndex] = @orderIndex, [isAreaVisible] = @isAreaVisible, [isMeanDepthVisible] = @isMeanDepthVisible, [isMaxDepthVisible] = @isMaxDepthVisible, [isVolumeVisible] = @isVolumeVisible, [isPerimeterVisible] = @isPerimeterVisible, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isAreaReductionVisible] = @isAreaReductionVisible, [attributeTypeKey] = @attributeTypeKey  where id = @id";
			using (var commandWoundGraph_1 = GetCommand(txtSQL_WoundGraph_1))
			{
				commandWoundGraph_1.AddParameterWithValue("@id", DbType.Guid, row.id);
				commandWoundGraph_1.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				commandWoundGraph_1.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
				commandWoundGraph_1.AddParameterWithValue("@isAreaVisible", DbType.Boolean, nullForNothing(row.isAreaVisible));
				commandWoundGraph_1.AddParameterWithValue("@isMeanDepthVisible", DbType.Boolean, nullForNothing(row.isMeanDepthVisible));
				commandWoundGraph_1.AddParameterWithValue("@isMaxDepthVisible", DbType.Boolean, nullForNothing(row.isMaxDepthVisible));
				commandWoundGraph_1.AddParameterWithValue("@isVolumeVisible", DbType.Boolean, nullForNothing(row.isVolumeVisible));
				commandWoundGraph_1.AddParameterWithValue("@isPerimeterVisible", DbType.Boolean, nullForNothing(row.isPerimeterVisible));
				commandWoundGraph_1.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// New stays New. Any other state is written as Changed so that the edit is
				// synced.
				commandWoundGraph_1.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				commandWoundGraph_1.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				commandWoundGraph_1.AddParameterWithValue("@isAreaReductionVisible", DbType.Boolean, nullForNothing(row.isAreaReductionVisible));
				commandWoundGraph_1.AddParameterWithValue("@attributeTypeKey", DbType.Guid, nullForNothing(row.attributeTypeKey));
				// Runs the update. The using block disposes the command afterwards, whether the
				// call returns or throws.
				DoQuery(commandWoundGraph_1);
			}
		}

		/// <summary>
		/// ---If you want to select any other table into the WoundGraph_rowdata rows, put this function into a 
		///---partial (e.g. in your partial cs file) and also delete the '#' in the first column for the select in your partial Sql file.
		///
		/// </summary>
		protected override List<RowClasses.WoundGraph_rowdata> ReadRows(IDataReader reader)
		{
			List<RowClasses.WoundGraph_rowdata> instances = new List<RowClasses.WoundGraph_rowdata>();

			// Ordinals are resolved once by name before the loop. A result missing any of the
			// thirteen columns fails at GetOrdinal before any record is read, and a result with no
			// records gives an empty list.
			int indexWoundGraph_id = reader.GetOrdinal("id");
			int indexWoundGraph_name = reader.GetOrdinal("name");
			int indexWoundGraph_orderIndex = reader.GetOrdinal("orderIndex");
			int indexWoundGraph_isAreaVisible = reader.GetOrdinal("isAreaVisible");
			int indexWoundGraph_isMeanDepthVisible = reader.GetOrdinal("isMeanDepthVisible");
			int indexWoundGraph_isMaxDepthVisible = reader.GetOrdinal("isMaxDepthVisible");
			int indexWoundGraph_isVolumeVisible = reader.GetOrdinal("isVolumeVisible");
			int indexWoundGraph_isPerimeterVisible = reader.GetOrdinal("isPerimeterVisible");
			int indexWoundGraph_isDeleted = reader.GetOrdinal("isDeleted");
			int indexWoundGraph_modSyncState = reader.GetOrdinal("modSyncState");
			int indexWoundGraph_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int indexWoundGraph_isAreaReductionVisible = reader.GetOrdinal("isAreaReductionVisible");
			int indexWoundGraph_attributeTypeKey = reader.GetOrdinal("attributeTypeKey");

			List<Tuple<string, int>> columnMappings = new List<Tuple<string, int>>();

			// One row object is built per record, in reader order.
			while (reader.Read())
			{
				var id = reader.GetGuid(indexWoundGraph_id);
				var modSyncState = reader.GetInt32(indexWoundGraph_modSyncState);
				// serverChangeDate is read as UTC, which reverses the ToDateTimeUtc used on write.
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(indexWoundGraph_serverChangeDate));
				var isDeleted = reader.GetBoolean(indexWoundGraph_isDeleted);

				// id, modSyncState and serverChangeDate go through the constructor. Only name is
				// checked for NULL, and a NULL name becomes null. Every other field, including
				// orderIndex and attributeTypeKey, is read directly with its typed getter.
				RowClasses.WoundGraph_rowdata instance =
					new RowClasses.WoundGraph_rowdata(
						id
					 ,	modSyncState
					, serverChangeDate) { name = reader.IsDBNull(indexWoundGraph_name) ? null : reader.GetString(indexWoundGraph_name), orderIndex = reader.GetInt32(indexWoundGraph_orderIndex), isAreaVisible = reader.GetBoolean(indexWoundGraph_isAreaVisible), isMeanDepthVisible = reader.GetBoolean(indexWoundGraph_isMeanDepthVisible), isMaxDepthVisible = reader.GetBoolean(indexWoundGraph_isMaxDepthVisible), isVolumeVisible = reader.GetBoolean(indexWoundGraph_isVolumeVisible), isPerimeterVisible = reader.GetBoolean(indexWoundGraph_isPerimeterVisible), isDeleted = reader.GetBoolean(indexWoundGraph_isDeleted), isAreaReductionVisible = reader.GetBoolean(indexWoundGraph_isAreaReductionVisible), attributeTypeKey = reader.GetGuid(indexWoundGraph_attributeTypeKey) };
				instances.Add(instance);
			}

			return instances;
		}

		#region Current Table Definition Status:
		/*
		(WoundGraph version: 148)
		CREATE TABLE [dbo].[WoundGraph](
	[id] [uniqueidentifier] NOT NULL,
	[name] [nvarchar](100) NULL,
	[orderIndex] [int] NULL,
	[isAreaVisible] [bit] NOT NULL,
	[isMeanDepthVisible] [bit] NOT NULL,
	[isMaxDepthVisible] [bit] NOT NULL,
	[isVolumeVisible] [bit] NOT NULL,
	[isPerimeterVisible] [bit] NOT NULL,
	[isDeleted] [bit] NOT NULL,
	[modSyncState] [int] NOT NULL,
	[serverChangeDate] [datetime] NOT NULL,
	[isAreaReductionVisible] [bit] NOT NULL,
	[attributeTypeKey] [uniqueidentifier] NULL,
	PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]

GO
*/

		#endregion

		protected override string tableName { get { return "[WoundGraph]"; } }
		/// <summary>
		/// Alias that standardColumns puts in front of each column. Queries built from that list
		/// must name the table with this alias.
		/// </summary>
		protected override string tableNameAlias { get { return "[wg]"; } }
		/// <summary>
		/// The same thirteen columns, by the same names, that ReadRows looks up, so a select built
		/// on this list satisfies every GetOrdinal call.
		/// </summary>
		protected override string standardColumns { get { return " [wg].[id], [wg].[name], [wg].[orderIndex], [wg].[isAreaVisible], [wg].[isMeanDepthVisible], [wg].[isMaxDepthVisible], [wg].[isVolumeVisible], [wg].[isPerimeterVisible], [wg].[isDeleted], [wg].[modSyncState], [wg].[serverChangeDate], [wg].[isAreaReductionVisible], [wg].[attributeTypeKey] "; } }

		/// <summary>
		/// Derived classes must implement this to indicate whether the db operation is a soft or hard delete.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }  
	}  // end of class WoundGraph_dataAccess
}
