/*
 * Reads and writes rows of the WoundAttribute table, which ties an attribute type and a string
 * value to a series, and adds queries by series, by attribute type and value, and for duplicated
 * series and type pairs. Each select hands its command to the base class's doSelectQuery or
 * doSelectOneQuery, which map the result through ReadRows or through a reader method that is
 * passed in. insert and update stamp the row from the injected clock before writing, and update
 * also sets the sync state. Deletion is soft: rows stay in the table and isDeleted marks them, and
 * the queries written out here filter on isDeleted = 0.
 */
namespace Silhouette.DataAccess.Domain
{
	using System;
	using System.Linq;
	using System.Text;
	using System.Data;
	using System.Collections.Generic;
	using Silhouette.DataAccess.Framework;
	using NodaTime;
	using Silhouette.DataAccess.Extensions;

	/// <summary>
	/// # であり、 $ ではない列は自動生成されないデータアクセスです。
	/// </summary>
	internal abstract class WoundAttribute_dataAccess : DataAccessBase<RowClasses.WoundAttribute_rowdata>
	{
		/// <summary>
		/// Source of the serverChangeDate stamps written by insert and update. Because the clock
		/// can be injected, a fixed IClock gives predictable stamps.
		/// </summary>
		private readonly IClock clock;

		/// <summary>
		/// Returns the live attributes of one series, ordered by GetGeneralOrderByString. The
		/// select names all seven columns that ReadRows looks up by name. A series with no live
		/// rows gives an empty list, because ReadRows adds nothing when the reader has no records.
		/// </summary>
		public List<RowClasses.WoundAttribute_rowdata> SelectBySeries(Guid seriesFk)
		{
			var sqlSeriesId = "select id, seriesFk, attributeTypeFk, value, modSyncState,  serverChangeDate, isDeleted from WoundAttribute where seriesFk = @seriesFk and isDeleted = 0 " + GetGeneralOrderByString();
			using (var command = GetCommand(sqlSeriesId))
			{
				command.AddParameterWithValue("@seriesFk", DbType.Guid, seriesFk);
				return doSelectQuery(command);
			}
		}

		/// <summary>
		/// Looks up the live attribute of one type in one series through doSelectOneQuery.
		/// SelectDuplicateWoundAttributes exists to find pairs that have more than one such row, so
		/// this filter can match several rows.
		/// </summary>
		public RowClasses.WoundAttribute_rowdata SelectBySeriesAndAttributeType(Guid seriesFk, Guid attributeTypeFk)
		{
			var sqlSeriesId = "select id, seriesFk, attributeTypeFk, value, modSyncState,  serverChangeDate, isDeleted from WoundAttribute where seriesFk = @seriesFk" +
							  " and attributeTypeFk = @attributeTypeFk and isDeleted = 0" + GetGeneralOrderByString();
			using (var command = GetCommand(sqlSeriesId))
			{
				command.AddParameterWithValue("@seriesFk", DbType.Guid, seriesFk);
				command.AddParameterWithValue("@attributeTypeFk", DbType.Guid, attributeTypeFk);
				return doSelectOneQuery(command);
			}
		}

		/// <summary>
		/// Finds live attributes in other series that carry the given value for an attribute type.
		/// The type is named by its attributeTypeKey rather than its id, and the join turns the key
		/// into matching type ids. Example: with key K, value "A" and excluded series S, a row of S
		/// with "A" is left out, a row of series T with "A" is returned, and a row of T with "B" is
		/// not.
		/// </summary>
		public List<RowClasses.WoundAttribute_rowdata> SelectByAttributeTypeKeyAndValue(Guid attributeTypeKey, string value, Guid excludedSeriesId)
		{
			// Only the columns of wa are selected, and ReadRows finds them by name, so their order
			// in the table does not matter. The three pieces are joined by plain concatenation, so
			// the spaces at each seam keep the words apart.
			const string sql = @"SELECT wa.* from WoundAttribute wa INNER JOIN AttributeType at on at.id = wa.attributeTypeFk " +
                               "WHERE at.attributeTypeKey = @attributeTypeKey AND value = @value AND wa.seriesFk <> @excludedSeriesId" +
                               "       AND wa.isDeleted = 0";

			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@excludedSeriesId", DbType.Guid, excludedSeriesId);
				command.AddParameterWithValue("@attributeTypeKey", DbType.Guid, attributeTypeKey);
				command.AddParameterWithValue("@value", DbType.String, value);
				return doSelectQuery(command);
			}
		}

		/// <summary>
		/// Collects every row of each (seriesFk, attributeTypeFk) pair that has more than one live
		/// row, in two steps. One grouped query lists the pairs, then one query per pair loads its
		/// rows, so n duplicated pairs cost n + 1 round trips. Example: series S with two live rows
		/// of type T and one of type U gives the single pair (S, T), and the result holds the rows
		/// for S and T.
		/// </summary>
		public List<RowClasses.WoundAttribute_rowdata> SelectDuplicateWoundAttributes()
		{
			// The pair is the group key, and count(*) > 1 keeps only pairs seen more than once
			// among rows with isdeleted = 0.
			var duplicateIdsSql = string.Format("select seriesFk, attributeTypeFk from {0} where isdeleted = 0 group by seriesFk, attributeTypeFk having count(*) > 1", tableName);

			List<DuplicateWoundAttribute> duplicates;

			using (var duplicateCommand = GetCommand(duplicateIdsSql))
			{
				// ReadDuplicates is passed as the reader because this result has only the two key
				// columns. ReadRows would fail in GetOrdinal while looking up the others.
				duplicates = doSelectQuery(duplicateCommand, ReadDuplicates);
			}

			List<RowClasses.WoundAttribute_rowdata> duplicateAttributes = new List<RowClasses.WoundAttribute_rowdata>();

			foreach (var duplicate in duplicates)
			{
				// The SQL text is the same for every pair, and only the two parameter values
				// change.
				var sqlSeriesId = GetStandardSelect(false, "seriesFk = @seriesFk and attributeTypeFk = @AttributeTypeId");
				using (var command = GetCommand(sqlSeriesId))
				{
					command.AddParameterWithValue("@seriesFk", DbType.Guid, duplicate.SeriesId);
					command.AddParameterWithValue("@AttributeTypeId", DbType.Guid, duplicate.AttributeTypeId);
					duplicateAttributes.AddRange(doSelectQuery(command));
				}
			}

			return duplicateAttributes;
		}

		/// <summary>
		/// Maps the grouped result to key pairs. Both ordinals are resolved once before the loop
		/// and reused for each record.
		/// </summary>
		private static List<DuplicateWoundAttribute> ReadDuplicates(IDataReader reader)
		{
			List<DuplicateWoundAttribute> duplicates = new List<DuplicateWoundAttribute>();

			int seriesFk = reader.GetOrdinal("seriesFk");
			int attributeTypeFk = reader.GetOrdinal("attributeTypeFk");

			while (reader.Read())
			{
				DuplicateWoundAttribute duplicateWoundAttribute = new DuplicateWoundAttribute { SeriesId = reader.GetGuid(seriesFk), AttributeTypeId = reader.GetGuid(attributeTypeFk) };
				duplicates.Add(duplicateWoundAttribute);
			}

			return duplicates;
		}

		/// <summary>
		/// Holds one (series, attribute type) key from the grouped query and is used only inside
		/// this class.
		/// </summary>
		private sealed class DuplicateWoundAttribute
		{
			public Guid AttributeTypeId { get; set; }
			public Guid SeriesId { get; set; }
		}

		/// <summary>
		/// dataAccess goes to the base class. A null clock becomes SystemClock.Instance.
		/// </summary>
		public WoundAttribute_dataAccess(IDataAccess dataAccess, IClock clock = null)
			: base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Writes the row's id, attribute type, value, stamp, deleted flag and series. The insert
		/// lists no modSyncState column.
		/// </summary>
		public void insert(RowClasses.WoundAttribute_rowdata row)
		{
			// The stamp is stored on the row before the parameters are built, so after the call
			// the caller's row holds the same value that was written.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			var txtSQL_WoundAttribute_1 = "insert [WoundAttribute] (id, [attributeTypeFk], [value], [serverChangeDate], [isDeleted], [seriesFk]) values(@id, @attributeTypeFk, @value, @serverChangeDate, @isDeleted, @seriesFk)";
			using (var commandWoundAttribute_1 = GetCommand(txtSQL_WoundAttribute_1))
			{
				commandWoundAttribute_1.AddParameterWithValue("@id", DbType.Guid, row.id);
				commandWoundAttribute_1.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
				commandWoundAttribute_1.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
				commandWoundAttribute_1.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				commandWoundAttribute_1.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				commandWoundAttribute_1.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
				DoQuery(commandWoundAttribute_1);
			}
		}

		/// <summary>
		/// Rewrites every column of the row whose id matches, including isDeleted, which is how
		/// this soft-deleting table marks a row as removed.
		/// </summary>
		public void update(RowClasses.WoundAttribute_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			var txtSQL_WoundAttribute_1 = "update [WoundAttribute] set [attributeTypeFk] = @attributeTypeFk, [value] = @value, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [seriesFk] = @seriesFk  where id = @id";
			using (var commandWoundAttribute_1 = GetCommand(txtSQL_WoundAttribute_1))
			{
				commandWoundAttribute_1.AddParameterWithValue("@id", DbType.Guid, row.id);
				commandWoundAttribute_1.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
				commandWoundAttribute_1.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
				// New stays New. Any other state, including one already synced, is written as
				// Changed.
				commandWoundAttribute_1.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				commandWoundAttribute_1.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				commandWoundAttribute_1.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				commandWoundAttribute_1.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
				DoQuery(commandWoundAttribute_1);
			}
		}

		/// <summary>
		/// ---If you want to select any other table into the WoundAttribute_rowdata rows, put this function into a 
		///---partial (e.g. in your partial cs file) and also delete the '#' in the first column for the select in your partial Sql file.
		///
		/// </summary>
		protected override List<RowClasses.WoundAttribute_rowdata> ReadRows(IDataReader reader)
		{
			List<RowClasses.WoundAttribute_rowdata> instances = new List<RowClasses.WoundAttribute_rowdata>();

			// Ordinals are looked up by name once, before the loop. A result that lacks any of the
			// seven columns fails here, so every select feeding ReadRows must return all of them.
			int indexWoundAttribute_id = reader.GetOrdinal("id");
			int indexWoundAttribute_attributeTypeFk = reader.GetOrdinal("attributeTypeFk");
			int indexWoundAttribute_value = reader.GetOrdinal("value");
			int indexWoundAttribute_modSyncState = reader.GetOrdinal("modSyncState");
			int indexWoundAttribute_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int indexWoundAttribute_isDeleted = reader.GetOrdinal("isDeleted");
			int indexWoundAttribute_seriesFk = reader.GetOrdinal("seriesFk");

			List<Tuple<string, int>> columnMappings = new List<Tuple<string, int>>();

			while (reader.Read())
			{
				var id = reader.GetGuid(indexWoundAttribute_id);
				var modSyncState = reader.GetInt32(indexWoundAttribute_modSyncState);
				// The datetime is read as UTC, which reverses the ToDateTimeUtc used on write.
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(indexWoundAttribute_serverChangeDate));
				var isDeleted = reader.GetBoolean(indexWoundAttribute_isDeleted);

				// id, modSyncState and serverChangeDate go through the constructor, and the
				// initializer sets the rest. Only value is checked for NULL, and a NULL value
				// becomes null. The other fields are read directly with typed getters.
				RowClasses.WoundAttribute_rowdata instance =
					new RowClasses.WoundAttribute_rowdata(
						id
					 ,	modSyncState
					, serverChangeDate) { attributeTypeFk = reader.GetGuid(indexWoundAttribute_attributeTypeFk), value = reader.IsDBNull(indexWoundAttribute_value) ? null : reader.GetString(indexWoundAttribute_value), isDeleted = reader.GetBoolean(indexWoundAttribute_isDeleted), seriesFk = reader.GetGuid(indexWoundAttribute_seriesFk) };
				instances.Add(instance);
			}

			return instances;
		}

		#region Current Table Definition Status:
		/*
		(WoundAttribute version: 43)
		CREATE TABLE [dbo].[WoundAttribute](
	[id] [uniqueidentifier] NOT NULL,
	[attributeTypeFk] [uniqueidentifier] NULL,
	[value] [nvarchar](1000) NULL,
	[modSyncState] [int] NOT NULL,
	[serverChangeDate] [datetime] NULL,
	[isDeleted] [bit] NOT NULL,
	[seriesFk] [uniqueidentifier] NULL,
 CONSTRAINT [PK_WoundAttribute] PRIMARY KEY NONCLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]

GO
*/

		#endregion

		protected override string tableName { get { return "[WoundAttribute]"; } }
		/// <summary>
		/// Alias that standardColumns puts in front of every column. The two must change together.
		/// </summary>
		protected override string tableNameAlias { get { return "[wa]"; } }
		/// <summary>
		/// Lists the same seven columns, by the same names, that ReadRows looks up, each prefixed
		/// with the [wa] alias.
		/// </summary>
		protected override string standardColumns { get { return " [wa].[id], [wa].[attributeTypeFk], [wa].[value], [wa].[modSyncState], [wa].[serverChangeDate], [wa].[isDeleted], [wa].[seriesFk] "; } }

		/// <summary>
		/// Derived classes must implement this to indicate whether the db operation is a soft or hard delete.
		/// </summary>
		protected override bool isSoftDelete { get { return true; } }  
	}  // end of class WoundAttribute_dataAccess
}
