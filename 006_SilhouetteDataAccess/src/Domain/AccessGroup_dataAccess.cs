/*
 * Reads and writes AccessGroup rows, each holding a name, a description and a canAccessAllUnits
 * flag. Lookups either pass a WHERE fragment to the base's GetStandardSelect or, for the per-user
 * query, run hand-written join SQL. Both routes hand their command to the base, and ReadRows maps
 * the resulting columns into rows. insert and update first stamp serverChangeDate from the
 * injected clock, and update also normalises modSyncState. Ordering by name appears both in
 * GetGeneralOrderByString and in SelectByUser's own SQL.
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
	/// Abstract, so only a subclass is constructed; the clock it receives governs every
	/// serverChangeDate this class writes.
	/// </summary>
	internal abstract class AccessGroup_dataAccess : DataAccessBase<AccessGroup_rowdata>
	{
		private readonly IClock clock;        
	
		/// <summary>
		/// Returns one row through doSelectOneQuery, excluding deleted rows; the name travels as a
		/// parameter and is never concatenated into the SQL.
		/// </summary>
		public AccessGroup_rowdata SelectByName(string name)
		{
			string selectString = GetStandardSelect(returnDeletedRows: false, whereClause: "name = @name");
			
			using (var command = GetCommand(selectString))
			{
				command.AddParameterWithValue("name", DbType.String, name);
				return doSelectOneQuery(command);				
			}
		}

		/// <summary>
		/// Lists the access groups a staff user holds through the StaffUserAccessGroup link table,
		/// sorted by name.
		/// </summary>
		public System.Collections.Generic.IReadOnlyList<AccessGroup_rowdata> SelectByUser(System.Guid staffUserId)
		{
			// A group counts only when the group, the link row and the user all have isDeleted =
			// 0, so flagging any one of the three hides it. ag.* works with ReadRows because
			// ReadRows finds columns by name rather than by position.
			const string sql = @"SELECT ag.* FROM dbo.AccessGroup ag
          INNER JOIN StaffUserAccessGroup suag on suag.accessGroupFk = ag.id
          INNER JOIN StaffUser su on su.id = suag.staffUserFk
          WHERE su.id = @staffUserId AND ag.isDeleted = 0 AND suag.isDeleted = 0 and su.isDeleted = 0
          ORDER BY ag.name";
			
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("staffUserId", DbType.Guid, staffUserId);
				return doSelectQuery(command);				
			}
		}
	
		/// <summary>
		/// The leading and trailing spaces let the clause be appended directly after other SQL text
		/// without running words together.
		/// </summary>
		protected override string GetGeneralOrderByString()
		{
			return " ORDER BY name ASC ";
		}
	
		/// <summary>
		/// Passing no clock falls back to SystemClock.Instance, so clock is never null.
		/// </summary>
		public AccessGroup_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance ;
		}		

		
		public void insert(AccessGroup_rowdata row)
		{
			// The stamped instant is stored on the caller's row before the write, keeping the
			// object and the database in step.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is left out here, so new rows take whatever the table supplies for that
			// column.
			const string insertSql = @"insert [AccessGroup] (id, [name], [description], [canAccessAllUnits], [serverChangeDate], [isDeleted]) values(@id, @name, @description, @canAccessAllUnits, @serverChangeDate, @isDeleted)";
	
			using (var command = GetCommand(insertSql))
			{				
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@canAccessAllUnits", DbType.Boolean, nullForNothing(row.canAccessAllUnits));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				
				DoQuery(command);
			}
		}

		public void update(AccessGroup_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			const string updateSql = @"update [AccessGroup] set [name] = @name, [description] = @description, [canAccessAllUnits] = @canAccessAllUnits, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
	
			using (var command = GetCommand(updateSql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				command.AddParameterWithValue("@canAccessAllUnits", DbType.Boolean, nullForNothing(row.canAccessAllUnits));
				// Only 2 survives unchanged; 0, 1 or any other value is written as 1.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				
				DoQuery(command);
			}
		}

		/// <summary>
		/// name and description go through GetString with no DBNull check, so those columns must
		/// hold non-null values for a row to be read.
		/// </summary>
		protected override List<AccessGroup_rowdata> ReadRows(IDataReader reader)
		{
			var result = new List<AccessGroup_rowdata>();

			int idColumnIndex = reader.GetOrdinal("id");
			int nameColumnIndex = reader.GetOrdinal("name");
			int descriptionColumnIndex = reader.GetOrdinal("description");
			int canAccessAllUnitsColumnIndex = reader.GetOrdinal("canAccessAllUnits");
			int modSyncStateColumnIndex = reader.GetOrdinal("modSyncState");
			int serverChangeDateColumnIndex = reader.GetOrdinal("serverChangeDate");
			int isDeletedColumnIndex = reader.GetOrdinal("isDeleted");
			
			while (reader.Read())
			{				
				System.Guid id = reader.GetGuid(idColumnIndex) ;
				int modSyncState = reader.GetInt32(modSyncStateColumnIndex);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumnIndex));

				var row = new AccessGroup_rowdata(id, modSyncState, serverChangeDate);

				row.name = reader.GetString(nameColumnIndex);;
				row.description = reader.GetString(descriptionColumnIndex);;
				row.canAccessAllUnits = reader.GetBoolean(canAccessAllUnitsColumnIndex);;
				row.isDeleted = reader.GetBoolean(isDeletedColumnIndex);;
							
				result.Add(row);
			}

			return result;
		}

        protected override string tableName => "[AccessGroup]";

        protected override string tableNameAlias => "[ag]";

        protected override string standardColumns => " [ag].[id], [ag].[name], [ag].[description], [ag].[canAccessAllUnits], [ag].[modSyncState], [ag].[serverChangeDate], [ag].[isDeleted] ";

        protected override bool isSoftDelete => true;
    }
}
