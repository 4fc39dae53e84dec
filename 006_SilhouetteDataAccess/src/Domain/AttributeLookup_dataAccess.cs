/*
 * Reads and writes AttributeLookup rows through the DataAccessBase helpers. Several queries find
 * lookups by joining through AttributeType to search definitions, attribute sets or assessment
 * type versions, and every query selects al.* so that ReadRows finds each column it needs. The
 * finder methods differ in ordering and in how includeDeleted is applied: some build it into the
 * SQL text, and SelectByAttributeSet binds it as a parameter. insert and update stamp
 * serverChangeDate from the injected clock before binding values and running DoQuery.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using Silhouette.DataAccess;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using IDataReaderExtensions = Silhouette.DataAccess.Extensions.IDataReaderExtensions;
using IDbCommandExtensions = Silhouette.DataAccess.Framework.IDbCommandExtensions;

// Table: AttributeLookup (5d92b8db-b341-4326-bb1c-02eab81ad365)
// Description: This stores the lookup field information for the attribute lookup whereas AttributeValue stores the actual lookup data. (196c1c6e-68ab-4cb5-9a24-4fcdd28be2fb)

#region Code
namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Abstract; the overrides at the end give the base class the table name, [al] alias, column
	/// list and soft-delete flag.
	/// </summary>
	internal abstract class AttributeLookup_dataAccess : DataAccessBase<AttributeLookup_rowdata>
	{
		public List<AttributeLookup_rowdata> GetBySearchDefinitionType(SearchDefinitionType searchDefinitionType)
		{
			// All three joined tables must be non-deleted. Lookups are ordered first by their
			// attribute type's position in the search definition, then by their own orderIndex. If
			// two matching search definition rows point at the same attribute type, each lookup is
			// returned twice.
			string sql = "SELECT al.* FROM AttributeLookup al INNER JOIN AttributeType at on at.id = al.attributeTypeFk " +
			             "INNER JOIN SearchDefinitionAttributeType sdat ON sdat.attributeTypeFk = at.id " +
				           "WHERE al.isDeleted = 0 AND at.isDeleted = 0 AND sdat.isDeleted = 0 AND sdat.searchType = @searchType " +
				           "ORDER BY sdat.orderIndex, al.orderIndex";

			using (IDbCommand cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@searchType", DbType.Int32, (int)searchDefinitionType);
				return doSelectQuery(cmd);
			} // End of Using the IDbCommand
		} // End of Get By Search Definition Type
		
		public List<AttributeLookup_rowdata> GetAttributeLookups(Guid attributeTypeFk, bool includeDeleted)
		{
			// Orders by orderIndex alone rather than the general order, so deleted and live rows
			// are interleaved when includeDeleted is true.
			string sql = GetStandardSelect(includeDeleted, "attributeTypeFk = @attributeTypeFk") + " order by orderIndex";
			
			using (IDbCommand cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, attributeTypeFk);
				return doSelectQuery(cmd);
			} // End of Using the IDbCommand
		} // End of Get Attribute Lookups

		public List<AttributeLookup_rowdata> GetAttributeLookups(bool includeDeleted, params Guid[] attributeTypesFk)
		{
			// Gives each key its own numbered parameter; for three keys this yields
			// @attributeType1, @attributeType2 and @attributeType3.
			var types = attributeTypesFk.Select((fk, ix) =>
				new { parameter = $"@attributeType{ix+1}", fk = fk }).ToArray();

			string fkvals = string.Empty;
			if (types != null && types.Any())
			{
				// One key becomes an equality test and two or more become an IN list, such as
				// attributeTypeFk in (@attributeType1,@attributeType2). With no keys the filter
				// stays an empty string.
				fkvals = types.Length == 1
					? "attributeTypeFk = @attributeType1"
					: $"attributeTypeFk in ({ string.Join(",", types.Select(p => p.parameter)) })";
			}
			string sql = GetStandardSelect(includeDeleted, fkvals) + " order by orderIndex";
			
			using (IDbCommand cmd = GetCommand(sql))
			{
				// Binds the same names that were written into the SQL, keeping each parameter
				// paired with its key.
				foreach (var type in types)
					cmd.AddParameterWithValue(type.parameter, DbType.Guid, type.fk);
				return doSelectQuery(cmd);
			} // End of Using the IDbCommand
		} // End of Get Attribute Lookups
		
		public List<AttributeLookup_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeVersionId, bool includeDeleted)
		{
			  
			// Walks from lookup to attribute type, attribute set and the set's link to the
			// version. The parent rows must always be non-deleted, whatever includeDeleted says.
			var sql = @"select al.* from AttributeLookup al
          inner join attributetype at on at.id = al.attributeTypeFk
          inner join attributeSet atts on atts.id = at.attributeSetFk
          inner join AttributeSetAssessmentTypeVersion asatv ON atts.id = asatv.attributeSetFk
          where asatv.assessmentTypeVersionFk = @AssessmentTypeVersion and atts.isdeleted = 0 and at.isdeleted = 0 and asatv.isdeleted = 0";
			
			// Only the lookup's own isDeleted check depends on includeDeleted. With no ORDER BY,
			// the order of the returned rows is not defined.
			if (!includeDeleted)
			{
				sql = sql + " and al.isdeleted = 0";
			}
			 

			using (IDbCommand cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@AssessmentTypeVersion", DbType.Guid, assessmentTypeVersionId);
				return doSelectQuery(cmd);
			} // End of Using the IDbCommand
		} // End of SelectByAssessmentTypeVersion Function
		  
		public List<AttributeLookup> SelectByAttributeSet(Guid attributeSetId, bool includeDeleted)
		{
			// Here includeDeleted is part of the SQL: when @includeDeleted is 1 the OR
			// short-circuits the al.isDeleted test, and when it is 0 only live lookups pass.
			string sql = @"
        select al.* from AttributeLookup al
          inner join AttributeType at on al.attributeTypeFk = at.id
        where at.attributeSetFk = @attributeSetId and at.isDeleted = 0 and (@includeDeleted = 1 or al.isDeleted = 0)";
			  
			using (IDbCommand cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@attributeSetId", DbType.Guid, attributeSetId);
				cmd.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);
				var rows = doSelectQuery(cmd);
				// Converts each row into an AttributeLookup with AttributeLookup.Load, and returns
				// an empty list if doSelectQuery gives null.
				return rows?.Select(AttributeLookup.Load).ToList() ?? new List<AttributeLookup>();
			} // End of Using the IDbCommand
		} // End of SelectByAttributeSet Function
		  

		protected override string GetGeneralOrderByString()
		{
			// isDeleted sorts ascending, so live rows (0) come before deleted ones (1), each group
			// ordered by orderIndex.
			return " order by isDeleted, orderIndex ";
		}

		#region Constructor
		private readonly IClock clock;
		public AttributeLookup_dataAccess(IDataAccess dataAccess, IClock clock = null) : base (dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}
		#endregion

		#region IUD
		public void insert(AttributeLookup_rowdata row)
		{
			// The stamp is kept on the row so the caller holds the same value the database stores.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is absent from the insert column list; all other columns that ReadRows
			// reads are written.
			string sql = @"insert [AttributeLookup] (id, [attributeTypeFk], [text], [orderIndex], [isDeleted], [serverChangeDate], [value], [code], [attributeLookupKey]) values(@id, @attributeTypeFk, @text, @orderIndex, @isDeleted, @serverChangeDate, @value, @code, @attributeLookupKey)";
		
			using (IDbCommand cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
				cmd.AddParameterWithValue("@text", DbType.String, nullForNothing(row.text));
				cmd.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
				cmd.AddParameterWithValue("@code", DbType.String, nullForNothing(row.code));
				cmd.AddParameterWithValue("@attributeLookupKey", DbType.Guid, nullForNothing(row.attributeLookupKey));

				DoQuery(cmd);
			} // Using

		} // insert

		public void update(AttributeLookup_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Matches on id only, so every listed column is overwritten with the row's current
			// values.
			string sql = @"update [AttributeLookup] set [attributeTypeFk] = @attributeTypeFk, [text] = @text, [orderIndex] = @orderIndex, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [value] = @value, [code] = @code, [attributeLookupKey] = @attributeLookupKey  where id = @id";
			
			using (IDbCommand cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
				cmd.AddParameterWithValue("@text", DbType.String, nullForNothing(row.text));
				cmd.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// A row still marked New stays New and any other state is stored as Changed,
				// without changing the row object.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32,(row.modSyncState == (int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
				cmd.AddParameterWithValue("@code", DbType.String, nullForNothing(row.code));
				cmd.AddParameterWithValue("@attributeLookupKey", DbType.Guid, nullForNothing(row.attributeLookupKey));
				DoQuery(cmd);
			} // Using

		} // update
		#endregion IUD

		#region Read Data
		protected override List<AttributeLookup_rowdata> ReadRows(IDataReader reader)
		{
			List<AttributeLookup_rowdata> rows = new List<AttributeLookup_rowdata>();
			// Ordinals are resolved once; GetOrdinal throws on a missing column, which is why
			// every custom query selects al.*.
			int idColumn = reader.GetOrdinal("id");
			int attributeTypeFkColumn = reader.GetOrdinal("attributeTypeFk");
			int textColumn = reader.GetOrdinal("text");
			int orderIndexColumn = reader.GetOrdinal("orderIndex");
			int isDeletedColumn = reader.GetOrdinal("isDeleted");
			int modSyncStateColumn = reader.GetOrdinal("modSyncState");
			int serverChangeDateColumn = reader.GetOrdinal("serverChangeDate");
			int valueColumn = reader.GetOrdinal("value");
			int codeColumn = reader.GetOrdinal("code");
			int attributeLookupKeyColumn = reader.GetOrdinal("attributeLookupKey");

			List<System.Tuple<string,int>> typeColumns = new List<System.Tuple<string, int>>(); 

			while (reader.Read())
			{
				// Mandatory fields. Use variables so we can call the new() construct.
				Guid id = reader.GetGuid(idColumn);
				// Constructor inputs are read without null checks, so these columns must be
				// non-null.
				int modSyncState = reader.GetInt32(modSyncStateColumn);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumn));
				Boolean isDeleted = reader.GetBoolean(isDeletedColumn);
				AttributeLookup_rowdata row = new AttributeLookup_rowdata(id, modSyncState, serverChangeDate);

				// Optional fields, checking for nulls...
				row.attributeTypeFk = reader.GetGuid(attributeTypeFkColumn);
				// text, orderIndex, attributeTypeFk and attributeLookupKey are read unchecked and
				// throw on NULL; only value and code are tested for NULL.
				row.text = reader.GetString(textColumn);
				row.orderIndex = reader.GetInt32(orderIndexColumn);
				row.isDeleted = reader.GetBoolean(isDeletedColumn);
				// A NULL value or code becomes a null string on the row.
				if (reader.IsDBNull(valueColumn))
				{
					row.value =  null;
				}
				else
				{
					row.value = reader.GetString(valueColumn);
				}
				if (reader.IsDBNull(codeColumn))
				{
					row.code =  null;
				}
				else
				{
					row.code = reader.GetString(codeColumn);
				}
				row.attributeLookupKey = reader.GetGuid(attributeLookupKeyColumn);

				rows.Add(row);
			} // Looping through the table row
		
			return rows;
		} // Read the data from the data reader and store in rows
		#endregion
		
		protected override string tableName
		{
			get { return "[AttributeLookup]"; }
		} // The table name in square brackets without an alias
		
		protected override string tableNameAlias
		{
			get { return "[al]"; }
		} // The table alias in square brackets
		
		protected override string standardColumns
		{
			// Lists the ten columns ReadRows resolves, each with the [al] alias.
			get { return " [al].[id], [al].[attributeTypeFk], [al].[text], [al].[orderIndex], [al].[isDeleted], [al].[modSyncState], [al].[serverChangeDate], [al].[value], [al].[code], [al].[attributeLookupKey] "; }
		} // The standard columns needed for a ReadRows function that have table name alias
		
		protected override bool isSoftDelete
		{
			// Lookups are deleted by setting isDeleted, which the includeDeleted arguments above
			// filter on.
			get { return true; }
		} // Are we soft deleting?
		
	} // End of class
} // End of Namespace
#endregion
