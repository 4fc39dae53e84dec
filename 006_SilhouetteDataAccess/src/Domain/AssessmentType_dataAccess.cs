	/*
	 * Reads and writes rows of the AssessmentType table through the shared DataAccessBase helpers.
	 * Each query builds its SQL text, either from GetStandardSelect or as a hand-written join, and
	 * binds values as command parameters. It then passes the command to doSelectQuery, and
	 * ReadRows turns the returned columns into row objects. insert and update first stamp
	 * serverChangeDate from the injected clock, so the row object and the stored value carry the
	 * same instant.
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

	// Table: AssessmentType (ada208e5-11a0-4973-bedf-af60a6412167)
	// Description: This is table stores the list of assessments that will be performed. (e31cc9ab-04c4-41b4-b82c-1e5422b7791a)

	#region Code
	namespace Silhouette.DataAccess.Domain
	{
		/// <summary>
		/// Abstract, so a concrete subclass supplies the rest; the overrides at the end give the
		/// base class its table name, alias, column list and soft-delete flag.
		/// </summary>
		internal abstract class AssessmentType_dataAccess : DataAccessBase<AssessmentType_rowdata>
		{
			public List<AssessmentType_rowdata> SelectAll(Boolean includeDeleted)
			{
				// No extra filter is passed, and the ordering clause is appended after the base
				// select.
				using (IDbCommand cmd = GetCommand(GetStandardSelect(includeDeleted, null) + GetGeneralOrderByString()))
				{
					return doSelectQuery(cmd);
				} // End of Using the IDbCommand
			} // End of SelectAll Function
			
			
			public List<AssessmentType_rowdata> SelectActiveByName(string assessmentTypeName)
			{
				// Selects at.* so the result has exactly the columns ReadRows needs; because of
				// the inner join, a type with two non-deleted Active versions of the same name
				// comes back twice.
				const string sql = @"SELECT at.* FROM AssessmentType at INNER JOIN AssessmentTypeVersion atv on atv.assessmentTypeFk = at.id " +
				                   @"WHERE atv.versionType = {0} AND atv.name = @assessmentTypeName AND at.isDeleted = 0 AND atv.isDeleted = 0 ";

				// string.Format writes the enum's integer value into {0} as a literal, while the
				// caller's name stays a bound parameter.
				using (IDbCommand cmd = GetCommand(string.Format(sql, (int) AssessmentTypeVersionType.Active) + GetGeneralOrderByString()))
				{
					cmd.AddParameterWithValue("@assessmentTypeName", DbType.String, assessmentTypeName);
					return doSelectQuery(cmd);
				} // End of Using the IDbCommand
			} // End of SelectActiveByName Function

			/// <summary>
			/// The column name is unqualified, so it must resolve unambiguously in every query it
			/// is appended to.
			/// </summary>
			protected override string GetGeneralOrderByString()
			{
				return " order by orderindex ";
			}

				  		    
			/// <summary>
			/// Source of the serverChangeDate stamp; a caller can pass a fixed clock to control it.
			/// </summary>
			private readonly IClock clock;
			public AssessmentType_dataAccess(IDataAccess dataAccess, IClock clock = null) : base (dataAccess)
			{
				this.clock = clock ?? SystemClock.Instance;
			}
				
			public void insert(AssessmentType_rowdata row)
			{
				// Written back onto the row before binding, so after the call the caller's row
				// holds the value sent to the database.
				row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
				// The column list leaves out modSyncState but writes every other column that
				// ReadRows reads.
				string sql = @"insert [AssessmentType] (id, [type], [orderIndex], [serverChangeDate], [isDeleted], [applicationRights], [abbreviation], [canIncludeInProgressNote], [isAllNotesIncluded]) values(@id, @type, @orderIndex, @serverChangeDate, @isDeleted, @applicationRights, @abbreviation, @canIncludeInProgressNote, @isAllNotesIncluded)";
			
				using (IDbCommand cmd = GetCommand(sql))
				{
					cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
					cmd.AddParameterWithValue("@type", DbType.Int32, nullForNothing(row.type));
					cmd.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
					// Stored as a UTC DateTime; ReadRows converts it back with ToInstantFromUtc,
					// so the round trip stays in UTC.
					cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
					cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
					cmd.AddParameterWithValue("@applicationRights", DbType.Int16, nullForNothing(row.applicationRights));
					cmd.AddParameterWithValue("@abbreviation", DbType.String, nullForNothing(row.abbreviation));
					cmd.AddParameterWithValue("@canIncludeInProgressNote", DbType.Boolean, nullForNothing(row.canIncludeInProgressNote));
					cmd.AddParameterWithValue("@isAllNotesIncluded", DbType.Boolean, nullForNothing(row.isAllNotesIncluded));

					DoQuery(cmd);
				} // Using
			} // insert
			
			public void update(AssessmentType_rowdata row)
			{
				row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
				// Matches on id alone and overwrites every listed column with whatever the row
				// currently holds.
				string sql = @"update [AssessmentType] set [type] = @type, [orderIndex] = @orderIndex, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [applicationRights] = @applicationRights, [abbreviation] = @abbreviation, [canIncludeInProgressNote] = @canIncludeInProgressNote, [isAllNotesIncluded] = @isAllNotesIncluded  where id = @id";
				
				using (IDbCommand cmd = GetCommand(sql))
				{
					cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
					cmd.AddParameterWithValue("@type", DbType.Int32, nullForNothing(row.type));
					cmd.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
					// A row still marked New stays New; any other state is stored as Changed. The
					// row object's own modSyncState is left as it was.
					cmd.AddParameterWithValue("@modSyncState", DbType.Int32,(row.modSyncState == (int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
					cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
					cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
					cmd.AddParameterWithValue("@applicationRights", DbType.Int16, nullForNothing(row.applicationRights));
					cmd.AddParameterWithValue("@abbreviation", DbType.String, nullForNothing(row.abbreviation));
					cmd.AddParameterWithValue("@canIncludeInProgressNote", DbType.Boolean, nullForNothing(row.canIncludeInProgressNote));
					cmd.AddParameterWithValue("@isAllNotesIncluded", DbType.Boolean, nullForNothing(row.isAllNotesIncluded));

					DoQuery(cmd);
				} // Using
			} // update
			

			protected override List<AssessmentType_rowdata> ReadRows(IDataReader reader)
			{
				List<AssessmentType_rowdata> rows = new List<AssessmentType_rowdata>();
				// Ordinals are resolved once before the loop. GetOrdinal throws if a column is
				// missing, so every query read here must return all ten columns.
				int idColumn = reader.GetOrdinal("id");
				int typeColumn = reader.GetOrdinal("type");
				int orderIndexColumn = reader.GetOrdinal("orderIndex");
				int modSyncStateColumn = reader.GetOrdinal("modSyncState");
				int serverChangeDateColumn = reader.GetOrdinal("serverChangeDate");
				int isDeletedColumn = reader.GetOrdinal("isDeleted");
				int applicationRightsColumn = reader.GetOrdinal("applicationRights");
				int abbreviationColumn = reader.GetOrdinal("abbreviation");
				int canIncludeInProgressNoteColumn = reader.GetOrdinal("canIncludeInProgressNote");
				int isAllNotesIncludedColumn = reader.GetOrdinal("isAllNotesIncluded");

				List<System.Tuple<string,int>> typeColumns = new List<System.Tuple<string, int>>(); 

				while (reader.Read())
				{
					// Mandatory fields. Use variables so we can call the new() construct.
					Guid id = reader.GetGuid(idColumn);
					// These three go into the constructor; the typed getters throw on a database
					// NULL, so these columns must be non-null.
					int modSyncState = reader.GetInt32(modSyncStateColumn);
					Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumn));
					Boolean isDeleted = reader.GetBoolean(isDeletedColumn);
					AssessmentType_rowdata row = new AssessmentType_rowdata(id, modSyncState, serverChangeDate);

					// Optional fields, checking for nulls...					
					row.type = reader.GetInt32(typeColumn);
					// type, orderIndex, applicationRights and the two flags are read without a
					// null check, so a NULL in any of them throws; only abbreviation is tested.
					row.orderIndex = reader.GetInt32(orderIndexColumn);
					row.isDeleted = reader.GetBoolean(isDeletedColumn);
					row.applicationRights = reader.GetInt16(applicationRightsColumn);
					if (reader.IsDBNull(abbreviationColumn))
					{
						row.abbreviation =  null;
					}
					else
					{
						row.abbreviation = reader.GetString(abbreviationColumn);
					}
					row.canIncludeInProgressNote = reader.GetBoolean(canIncludeInProgressNoteColumn);
					row.isAllNotesIncluded = reader.GetBoolean(isAllNotesIncludedColumn);

					rows.Add(row);
				} // Looping through the table row
		
				return rows;
			} // Read the data from the data reader and store in rows
		
			protected override string tableName
			{
				get { return "[AssessmentType]"; }
			} // The table name in square brackets without an alias
		
			protected override string tableNameAlias
			{
				get { return "[at]"; }
			} // The table alias in square brackets
		
			protected override string standardColumns
			{
				// The same ten columns ReadRows looks up, each prefixed with the [at] alias from
				// tableNameAlias.
				get { return " [at].[id], [at].[type], [at].[orderIndex], [at].[modSyncState], [at].[serverChangeDate], [at].[isDeleted], [at].[applicationRights], [at].[abbreviation], [at].[canIncludeInProgressNote], [at].[isAllNotesIncluded] "; }
			} // The standard columns needed for a ReadRows function that have table name alias
		
			protected override bool isSoftDelete
			{
				// The queries in this class filter on the isDeleted column instead of expecting
				// removed rows to be gone.
				get { return true; }
			} // Are we soft deleting?
		
					} // End of class
	} // End of Namespace
	#endregion
