	/*
	 * Reads and writes rows of the AttributeFile table through the DataAccessBase helpers. insert
	 * and update stamp serverChangeDate from the injected clock, bind each value as a command
	 * parameter and run the command with DoQuery. ReadRows maps reader columns back to row
	 * objects, and the property overrides give the base class the table name, alias and column
	 * list.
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
	using Silhouette.DataAccess.Domain;
	using Silhouette.DataAccess.Domain.RowClasses;
	using Silhouette.DataAccess.Extensions;
	using Silhouette.DataAccess.Framework;
	using IDataReaderExtensions = Silhouette.DataAccess.Extensions.IDataReaderExtensions;
	using IDbCommandExtensions = Silhouette.DataAccess.Framework.IDbCommandExtensions;

	// Table: AttributeFile (8e8e39cc-a10a-4848-be81-aeba44c04129)

	#region Code
	namespace Silhouette.DataAccess.Domain
	{
		/// <summary>
		/// Abstract; the only queries here are the write commands, and reading relies on ReadRows
		/// together with the base class select built from standardColumns.
		/// </summary>
		internal abstract class AttributeFile_dataAccess : DataAccessBase<AttributeFile_rowdata>
		{
			  		    
			private readonly IClock clock;
			public AttributeFile_dataAccess(IDataAccess dataAccess, IClock clock = null) : base (dataAccess)
			{
				// Without an injected clock, the stamp comes from the system clock.
				this.clock = clock ?? SystemClock.Instance;
			}
				
			public void insert(AttributeFile_rowdata row)
			{
				// The stamp is written back onto the row, so the caller sees the exact value
				// stored.
				row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
				// modSyncState is not in the column list; every other column that ReadRows reads
				// is written here.
				string sql = @"insert [AttributeFile] (id, [fileName], [fileType], [mimeType], [uploadedDate], [isDeleted], [serverChangeDate]) values(@id, @fileName, @fileType, @mimeType, @uploadedDate, @isDeleted, @serverChangeDate)";
			
				using (IDbCommand cmd = GetCommand(sql))
				{
					cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
					cmd.AddParameterWithValue("@fileName", DbType.String, nullForNothing(row.fileName));
					cmd.AddParameterWithValue("@fileType", DbType.Int32, nullForNothing(row.fileType));
					cmd.AddParameterWithValue("@mimeType", DbType.String, nullForNothing(row.mimeType));
					cmd.AddParameterWithValue("@uploadedDate", DbType.DateTime, nullForNothing(row.uploadedDate));
					cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
					// Converted to a UTC DateTime, which ReadRows turns back into an Instant with
					// ToInstantFromUtc.
					cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

					DoQuery(cmd);
				} // Using
			} // insert
			
			public void update(AttributeFile_rowdata row)
			{
				row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
				// The update matches on id only, and every listed column takes the row's current
				// value.
				string sql = @"update [AttributeFile] set [fileName] = @fileName, [fileType] = @fileType, [mimeType] = @mimeType, [uploadedDate] = @uploadedDate, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";
				
				using (IDbCommand cmd = GetCommand(sql))
				{
					cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
					cmd.AddParameterWithValue("@fileName", DbType.String, nullForNothing(row.fileName));
					cmd.AddParameterWithValue("@fileType", DbType.Int32, nullForNothing(row.fileType));
					cmd.AddParameterWithValue("@mimeType", DbType.String, nullForNothing(row.mimeType));
					cmd.AddParameterWithValue("@uploadedDate", DbType.DateTime, nullForNothing(row.uploadedDate));
					cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
					// New is kept as New and every other state becomes Changed; the row object's
					// modSyncState is not touched.
					cmd.AddParameterWithValue("@modSyncState", DbType.Int32,(row.modSyncState == (int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
					cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

					DoQuery(cmd);
				} // Using
			} // update
			

			protected override List<AttributeFile_rowdata> ReadRows(IDataReader reader)
			{
				List<AttributeFile_rowdata> rows = new List<AttributeFile_rowdata>();
				// GetOrdinal throws when a column is absent, so any query read through here must
				// return all eight columns.
				int idColumn = reader.GetOrdinal("id");
				int fileNameColumn = reader.GetOrdinal("fileName");
				int fileTypeColumn = reader.GetOrdinal("fileType");
				int mimeTypeColumn = reader.GetOrdinal("mimeType");
				int uploadedDateColumn = reader.GetOrdinal("uploadedDate");
				int isDeletedColumn = reader.GetOrdinal("isDeleted");
				int modSyncStateColumn = reader.GetOrdinal("modSyncState");
				int serverChangeDateColumn = reader.GetOrdinal("serverChangeDate");

				List<System.Tuple<string,int>> typeColumns = new List<System.Tuple<string, int>>(); 

				while (reader.Read())
				{
					// Mandatory fields. Use variables so we can call the new() construct.
					Guid id = reader.GetGuid(idColumn);
					// id, modSyncState and serverChangeDate feed the constructor and are read
					// without null checks.
					int modSyncState = reader.GetInt32(modSyncStateColumn);
					Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumn));
					Boolean isDeleted = reader.GetBoolean(isDeletedColumn);
					AttributeFile_rowdata row = new AttributeFile_rowdata(id, modSyncState, serverChangeDate);

					// Optional fields, checking for nulls...					
					if (!reader.IsDBNull(fileNameColumn)) row.fileName = reader.GetString(fileNameColumn);
					// fileName and mimeType are assigned only when not NULL, leaving the
					// constructor's value otherwise; fileType and isDeleted are read unchecked and
					// throw on NULL.
					row.fileType = reader.GetInt32(fileTypeColumn);
					if (!reader.IsDBNull(mimeTypeColumn)) row.mimeType = reader.GetString(mimeTypeColumn);
					row.uploadedDate = reader.GetDateTimeUtc(uploadedDateColumn);
					row.isDeleted = reader.GetBoolean(isDeletedColumn);

					rows.Add(row);
				} // Looping through the table row
		
				return rows;
			} // Read the data from the data reader and store in rows
		
			protected override string tableName
			{
				get { return "[AttributeFile]"; }
			} // The table name in square brackets without an alias
		
			protected override string tableNameAlias
			{
				get { return "[af]"; }
			} // The table alias in square brackets
		
			protected override string standardColumns
			{
				// Matches the eight names ReadRows resolves, all prefixed with the [af] alias.
				get { return " [af].[id], [af].[fileName], [af].[fileType], [af].[mimeType], [af].[uploadedDate], [af].[isDeleted], [af].[modSyncState], [af].[serverChangeDate] "; }
			} // The standard columns needed for a ReadRows function that have table name alias
		
			protected override bool isSoftDelete
			{
				// Deleted files stay in the table with isDeleted set.
				get { return true; }
			} // Are we soft deleting?
		
					} // End of class
	} // End of Namespace
	#endregion
