/*
 * Reads and writes Anatomy rows. Each row is placed by an optional parentId, a level and a
 * sortOrder within its group, and also carries text, codes and optional x/y coordinates.
 * GetNextSortOrder and GetMostRecentUpdateTime run their own scalar SQL. SelectByParentAndLevel
 * builds on the base's standard select and appends the sortOrder ordering from
 * GetGeneralOrderByString. insert and update stamp serverChangeDate from the injected clock before
 * writing, and that stamp is what GetMostRecentUpdateTime later reports for rows not flagged
 * deleted. ReadRows maps the columns back, turning DBNull into null for the nullable fields.
 */
using System;
using System.Collections.Generic;
using System.Data;

using NodaTime;

using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses ;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Abstract, so only a subclass is instantiated; the shared base supplies commands and query
	/// execution.
	/// </summary>
	internal abstract class Anatomy_dataAccess : DataAccessBase<Anatomy_rowdata>
	{
		private readonly IClock clock;        
	

		/// <summary>
		/// Gives the sortOrder for a new row placed beside anatomy: one more than the highest
		/// sortOrder among rows with the same parentId and level. For example, siblings at 0, 1 and
		/// 4 give 5.
		/// </summary>
		public int GetNextSortOrder(Anatomy_rowdata anatomy)
		{
			// A null argument yields 0, the same value the first row of an empty group receives.
			if (anatomy == null)
			{
				return 0;
			}

			// parentId = @parentId is never true when both sides are NULL, so the second branch
			// lets top-level rows match each other. isDeleted is not filtered, so flagged rows
			// still count toward the maximum.
			const string sql = @" select max(sortOrder) from anatomy where (parentId = @parentId or (parentId is null and @parentId is null)) and level = @level ";
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@parentId", DbType.Guid, nullForNothing(anatomy.parentId));
				command.AddParameterWithValue("@level", DbType.Int32, anatomy.level);

				// MAX over no matching rows is NULL; when that arrives as a null int?, -1 is used,
				// so the method returns 0.
				var maxSortOrder = (int?) DoScalarQuery(command) ?? -1;
				return maxSortOrder + 1;
			}
		}

		/// <summary>
		/// parentId is a non-nullable Guid compared with plain equality, so rows whose parentId is
		/// null are never returned here, unlike the null-aware match in GetNextSortOrder.
		/// </summary>
		public List<Anatomy_rowdata> SelectByParentAndLevel(System.Guid parentId, Int32 level)
		{
			// The order-by string goes after the standard select and its WHERE clause, so results
			// come back by sortOrder.
			string selectString = GetStandardSelect(returnDeletedRows: false, whereClause: " parentId = @parentId and level = @level ") + GetGeneralOrderByString();
			
			using (var command = GetCommand(selectString))
			{
				command.AddParameterWithValue("@parentId", DbType.Guid, parentId);
				command.AddParameterWithValue("@level", DbType.Int32, level);
				return doSelectQuery(command);				
			}
		}

		/// <summary>
		/// Returns the newest serverChangeDate among rows not flagged deleted, or null when there
		/// are none.
		/// </summary>
		public Instant? GetMostRecentUpdateTime()
		{
			const string sql = @"select top 1 serverChangeDate from Anatomy where isDeleted = 0 order by serverChangeDate desc";

			using (var command = GetCommand(sql))
			{
				// With top 1 and no matching row, the scalar result is null, and the cast yields
				// an empty DateTime?.
				var serverChangeDate = (DateTime?) DoScalarQuery(command);
				if (serverChangeDate.HasValue)
				{
					// Instant.FromDateTimeUtc rejects a DateTime whose Kind is not Utc, so the
					// kind is set first; the stored value is taken as UTC, matching the
					// ToDateTimeUtc used when writing.
					return Instant.FromDateTimeUtc(DateTime.SpecifyKind(serverChangeDate.Value, DateTimeKind.Utc));
				}
			}

			// default for Instant? is null.
			return default;
		}

		/// <summary>
		/// Also appended by SelectByParentAndLevel; the surrounding spaces keep it apart from the
		/// SQL it follows.
		/// </summary>
		protected override string GetGeneralOrderByString()
		{
			return " order by sortOrder ";
		}
	
		/// <summary>
		/// Without an explicit clock, SystemClock.Instance supplies the stamped time.
		/// </summary>
		public Anatomy_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance ;
		}		

		
		public void insert(Anatomy_rowdata row)
		{
			// The truncated instant is stored on the caller's row first, so the object carries
			// exactly the serverChangeDate that is inserted.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is not inserted; a new row gets whatever the table supplies for it.
			const string insertSql = @"insert [Anatomy] (id, [parentId], [text], [abbreviation], [level], [sortOrder], [allowText], [serverChangeDate], [isDeleted], [xCoordinate], [yCoordinate], [code], [displayText]) values(@id, @parentId, @text, @abbreviation, @level, @sortOrder, @allowText, @serverChangeDate, @isDeleted, @xCoordinate, @yCoordinate, @code, @displayText)";
	
			using (var command = GetCommand(insertSql))
			{				
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@parentId", DbType.Guid, nullForNothing(row.parentId));
				command.AddParameterWithValue("@text", DbType.String, nullForNothing(row.text));
				command.AddParameterWithValue("@abbreviation", DbType.String, nullForNothing(row.abbreviation));
				command.AddParameterWithValue("@level", DbType.Int32, nullForNothing(row.level));
				command.AddParameterWithValue("@sortOrder", DbType.Int32, nullForNothing(row.sortOrder));
				command.AddParameterWithValue("@allowText", DbType.Boolean, nullForNothing(row.allowText));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@xCoordinate", DbType.Int32, nullForNothing(row.xCoordinate));
				command.AddParameterWithValue("@yCoordinate", DbType.Int32, nullForNothing(row.yCoordinate));
				command.AddParameterWithValue("@code", DbType.String, nullForNothing(row.code));
				command.AddParameterWithValue("@displayText", DbType.String, nullForNothing(row.displayText));
				
				DoQuery(command);
			}
		}

		public void update(Anatomy_rowdata row)
		{
			// Every update refreshes the stamp, including one that only sets isDeleted, so
			// GetMostRecentUpdateTime changes only when the row stays undeleted.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			const string updateSql = @"update [Anatomy] set [parentId] = @parentId, [text] = @text, [abbreviation] = @abbreviation, [level] = @level, [sortOrder] = @sortOrder, [allowText] = @allowText, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [xCoordinate] = @xCoordinate, [yCoordinate] = @yCoordinate, [code] = @code, [displayText] = @displayText  where id = @id";
	
			using (var command = GetCommand(updateSql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@parentId", DbType.Guid, nullForNothing(row.parentId));
				command.AddParameterWithValue("@text", DbType.String, nullForNothing(row.text));
				command.AddParameterWithValue("@abbreviation", DbType.String, nullForNothing(row.abbreviation));
				command.AddParameterWithValue("@level", DbType.Int32, nullForNothing(row.level));
				command.AddParameterWithValue("@sortOrder", DbType.Int32, nullForNothing(row.sortOrder));
				command.AddParameterWithValue("@allowText", DbType.Boolean, nullForNothing(row.allowText));
				// Values other than 2 collapse to 1, so an update stores modSyncState as either 1
				// or 2.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@xCoordinate", DbType.Int32, nullForNothing(row.xCoordinate));
				command.AddParameterWithValue("@yCoordinate", DbType.Int32, nullForNothing(row.yCoordinate));
				command.AddParameterWithValue("@code", DbType.String, nullForNothing(row.code));
				command.AddParameterWithValue("@displayText", DbType.String, nullForNothing(row.displayText));
				
				DoQuery(command);
			}
		}

		/// <summary>
		/// Ordinals are fetched by name once before the loop, so column order in the select does
		/// not matter.
		/// </summary>
		protected override List<Anatomy_rowdata> ReadRows(IDataReader reader)
		{
			var result = new List<Anatomy_rowdata>();

			int idColumnIndex = reader.GetOrdinal("id");
			int parentIdColumnIndex = reader.GetOrdinal("parentId");
			int textColumnIndex = reader.GetOrdinal("text");
			int abbreviationColumnIndex = reader.GetOrdinal("abbreviation");
			int levelColumnIndex = reader.GetOrdinal("level");
			int sortOrderColumnIndex = reader.GetOrdinal("sortOrder");
			int allowTextColumnIndex = reader.GetOrdinal("allowText");
			int modSyncStateColumnIndex = reader.GetOrdinal("modSyncState");
			int serverChangeDateColumnIndex = reader.GetOrdinal("serverChangeDate");
			int isDeletedColumnIndex = reader.GetOrdinal("isDeleted");
			int xCoordinateColumnIndex = reader.GetOrdinal("xCoordinate");
			int yCoordinateColumnIndex = reader.GetOrdinal("yCoordinate");
			int codeColumnIndex = reader.GetOrdinal("code");
			int displayTextColumnIndex = reader.GetOrdinal("displayText");
			
			while (reader.Read())
			{				
				System.Guid id = reader.GetGuid(idColumnIndex) ;
				int modSyncState = reader.GetInt32(modSyncStateColumnIndex);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumnIndex));

				var row = new Anatomy_rowdata(id, modSyncState, serverChangeDate);

				// parentId, xCoordinate, yCoordinate and code are checked for DBNull and become
				// null. text, abbreviation, level, sortOrder, allowText, isDeleted and displayText
				// are read directly and must be non-null.
				if (reader.IsDBNull(parentIdColumnIndex))
				{
					row.parentId = null;
				}
				else
				{
					row.parentId = reader.GetGuid(parentIdColumnIndex);
				}
				row.text = reader.GetString(textColumnIndex);;
				row.abbreviation = reader.GetString(abbreviationColumnIndex);;
				row.level = reader.GetInt32(levelColumnIndex);;
				row.sortOrder = reader.GetInt32(sortOrderColumnIndex);;
				row.allowText = reader.GetBoolean(allowTextColumnIndex);;
				row.isDeleted = reader.GetBoolean(isDeletedColumnIndex);;
				if (reader.IsDBNull(xCoordinateColumnIndex))
				{
					row.xCoordinate = null;
				}
				else
				{
					row.xCoordinate = reader.GetInt32(xCoordinateColumnIndex);
				}
				if (reader.IsDBNull(yCoordinateColumnIndex))
				{
					row.yCoordinate = null;
				}
				else
				{
					row.yCoordinate = reader.GetInt32(yCoordinateColumnIndex);
				}
				if (reader.IsDBNull(codeColumnIndex))
				{
					row.code = null;
				}
				else
				{
					row.code = reader.GetString(codeColumnIndex);
				}
				row.displayText = reader.GetString(displayTextColumnIndex);;
							
				result.Add(row);
			}

			return result;
		}

        protected override string tableName => "[Anatomy]";

        protected override string tableNameAlias => "[a]";

        /// <summary>
        /// Every column is qualified with [a], which must stay equal to tableNameAlias for the
        /// standard select to resolve.
        /// </summary>
        protected override string standardColumns => " [a].[id], [a].[parentId], [a].[text], [a].[abbreviation], [a].[level], [a].[sortOrder], [a].[allowText], [a].[modSyncState], [a].[serverChangeDate], [a].[isDeleted], [a].[xCoordinate], [a].[yCoordinate], [a].[code], [a].[displayText] ";

        /// <summary>
        /// Rows are kept and flagged through isDeleted, which is why the hand-written queries here
        /// filter on isDeleted = 0 themselves.
        /// </summary>
        protected override bool isSoftDelete => true;
    }
}
