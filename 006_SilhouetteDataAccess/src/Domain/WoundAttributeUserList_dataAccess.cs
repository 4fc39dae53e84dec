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
	internal abstract class WoundAttributeUserList_dataAccess : DataAccessBase<RowClasses.WoundAttributeUserList_rowdata>
	{
		/// <summary>
		/// Injected so tests can supply a fixed clock. When none is given, SystemClock.Instance
		/// stamps real time.
		/// </summary>
		private readonly IClock clock;

		public WoundAttributeUserList_dataAccess(IDataAccess dataAccess, IClock clock = null)
			: base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Stamps row.serverChangeDate on the caller's object before the insert, truncated to
		/// centiseconds so it matches what a datetime column stores.
		/// </summary>
		public void insert(RowClasses.WoundAttributeUserList_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			// modSyncState is not written here, so the table must supply a value for that NOT NULL
			// column.
			var txtSQL_WoundAttributeUserList_1 = "insert [WoundAttributeUserList] (id, [woundAttributeFk], [staffUserFk], [name], [isDeleted], [serverChangeDate]) values(@id, @woundAttributeFk, @staffUserFk, @name, @isDeleted, @serverChangeDate)";
			using (var commandWoundAttributeUserList_1 = GetCommand(txtSQL_WoundAttributeUserList_1))
			{
				commandWoundAttributeUserList_1.AddParameterWithValue("@id", DbType.Guid, row.id);
				commandWoundAttributeUserList_1.AddParameterWithValue("@woundAttributeFk", DbType.Guid, nullForNothing(row.woundAttributeFk));
				commandWoundAttributeUserList_1.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				commandWoundAttributeUserList_1.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				commandWoundAttributeUserList_1.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				commandWoundAttributeUserList_1.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(commandWoundAttributeUserList_1);
			}
		}

		/// <summary>
		/// Replaces every column by id and re-stamps the change time. Fields left unset on the row
		/// overwrite what is stored.
		/// </summary>
		public void update(RowClasses.WoundAttributeUserList_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			var txtSQL_WoundAttributeUserList_1 = "update [WoundAttributeUserList] set [woundAttributeFk] = @woundAttributeFk, [staffUserFk] = @staffUserFk, [name] = @name, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";
			using (var commandWoundAttributeUserList_1 = GetCommand(txtSQL_WoundAttributeUserList_1))
			{
				commandWoundAttributeUserList_1.AddParameterWithValue("@id", DbType.Guid, row.id);
				commandWoundAttributeUserList_1.AddParameterWithValue("@woundAttributeFk", DbType.Guid, nullForNothing(row.woundAttributeFk));
				commandWoundAttributeUserList_1.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				commandWoundAttributeUserList_1.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				commandWoundAttributeUserList_1.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Sent is kept as Sent. Every other incoming state becomes Modified so that the
				// change is synced.
				commandWoundAttributeUserList_1.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				commandWoundAttributeUserList_1.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(commandWoundAttributeUserList_1);
			}
		}

		/// <summary>
		/// ---If you want to select any other table into the WoundAttributeUserList_rowdata rows, put this function into a 
		///---partial (e.g. in your partial cs file) and also delete the '#' in the first column for the select in your partial Sql file.
		///
		/// </summary>
		protected override List<RowClasses.WoundAttributeUserList_rowdata> ReadRows(IDataReader reader)
		{
			List<RowClasses.WoundAttributeUserList_rowdata> instances = new List<RowClasses.WoundAttributeUserList_rowdata>();

			int indexWoundAttributeUserList_id = reader.GetOrdinal("id");
			int indexWoundAttributeUserList_woundAttributeFk = reader.GetOrdinal("woundAttributeFk");
			int indexWoundAttributeUserList_staffUserFk = reader.GetOrdinal("staffUserFk");
			int indexWoundAttributeUserList_name = reader.GetOrdinal("name");
			int indexWoundAttributeUserList_isDeleted = reader.GetOrdinal("isDeleted");
			int indexWoundAttributeUserList_modSyncState = reader.GetOrdinal("modSyncState");
			int indexWoundAttributeUserList_serverChangeDate = reader.GetOrdinal("serverChangeDate");

			List<Tuple<string, int>> columnMappings = new List<Tuple<string, int>>();

			while (reader.Read())
			{
				var id = reader.GetGuid(indexWoundAttributeUserList_id);
				var modSyncState = reader.GetInt32(indexWoundAttributeUserList_modSyncState);
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(indexWoundAttributeUserList_serverChangeDate));
				var isDeleted = reader.GetBoolean(indexWoundAttributeUserList_isDeleted);

				// Only staffUserFk and name are checked for NULL here. The other values are read directly.
				RowClasses.WoundAttributeUserList_rowdata instance =
					new RowClasses.WoundAttributeUserList_rowdata(
						id
					 ,	modSyncState
					, serverChangeDate) { woundAttributeFk = reader.GetGuid(indexWoundAttributeUserList_woundAttributeFk), staffUserFk = reader.IsDBNull(indexWoundAttributeUserList_staffUserFk) ? null : new Nullable<Guid>(reader.GetGuid(indexWoundAttributeUserList_staffUserFk)), name = reader.IsDBNull(indexWoundAttributeUserList_name) ? null : reader.GetString(indexWoundAttributeUserList_name), isDeleted = reader.GetBoolean(indexWoundAttributeUserList_isDeleted) };
				instances.Add(instance);
			}

			return instances;
		}

		#region Current Table Definition Status:
		/*
		(WoundAttributeUserList version: 37)
		CREATE TABLE [dbo].[WoundAttributeUserList](
	[id] [uniqueidentifier] NOT NULL,
	[woundAttributeFk] [uniqueidentifier] NULL,
	[staffUserFk] [uniqueidentifier] NULL,
	[name] [nvarchar](100) NULL,
	[isDeleted] [bit] NOT NULL,
	[modSyncState] [int] NOT NULL,
	[serverChangeDate] [datetime] NULL,
 CONSTRAINT [PK_WoundAttributeUserList] PRIMARY KEY NONCLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]

GO
*/

		#endregion

		protected override string tableName { get { return "[WoundAttributeUserList]"; } }
		/// <summary>
		/// The alias must match the prefix in standardColumns, and those names must match the
		/// lookups in ReadRows.
		/// </summary>
		protected override string tableNameAlias { get { return "[waul]"; } }
		protected override string standardColumns { get { return " [waul].[id], [waul].[woundAttributeFk], [waul].[staffUserFk], [waul].[name], [waul].[isDeleted], [waul].[modSyncState], [waul].[serverChangeDate] "; } }

		/// <summary>
		/// Derived classes must implement this to indicate whether the db operation is a soft or hard delete.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }  
	}  // end of class WoundAttributeUserList_dataAccess
}
