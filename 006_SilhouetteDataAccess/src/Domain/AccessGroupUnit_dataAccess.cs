/*
 * Reads and writes rows of the AccessGroupUnit table, where each row pairs a unitFk with an
 * accessGroupFk. Both lookups pass a WHERE fragment to the base class's GetStandardSelect, which
 * also uses the overridden table name, alias and column list, and ReadRows maps the reader's
 * columns back into row objects. insert and update stamp the row's serverChangeDate from the
 * injected clock before writing. Only update writes modSyncState.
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
	/// Abstract, so it is only used through a subclass; the type argument fixes the row type that
	/// doSelectQuery returns.
	/// </summary>
	internal abstract class AccessGroupUnit_dataAccess : DataAccessBase<AccessGroupUnit_rowdata>
	{
		/// <summary>
		/// Source of serverChangeDate stamps; never null after construction because the constructor
		/// falls back to the system clock.
		/// </summary>
		private readonly IClock clock;        
	
		/// <summary>
		/// Passes returnDeletedRows false to the shared select; the id goes in as a typed Guid
		/// parameter rather than being spliced into the SQL text.
		/// </summary>
		public List<AccessGroupUnit_rowdata> SelectAllByAccessGroup(System.Guid accessGroupId)
		{
			string selectString = GetStandardSelect(returnDeletedRows: false, whereClause: "accessGroupFk = @accessGroupId");
			
			using (var command = GetCommand(selectString))
			{
				command.AddParameterWithValue("@accessGroupId", DbType.Guid, accessGroupId);;
				return doSelectQuery(command);				
			}
		}

		/// <summary>
		/// Same shape as SelectAllByAccessGroup but filtered on the unit side, so it yields the
		/// link rows for one unit.
		/// </summary>
		public List<AccessGroupUnit_rowdata> SelectByUnit(System.Guid unitId)
		{
			string selectString = GetStandardSelect(returnDeletedRows: false, whereClause: "unitFk = @unitId");
			
			using (var command = GetCommand(selectString))
			{
				command.AddParameterWithValue("@unitId", DbType.Guid, unitId);;
				return doSelectQuery(command);				
			}
		}
	
		/// <summary>
		/// Passing an IClock fixes the time that insert and update stamp; without one,
		/// SystemClock.Instance is used.
		/// </summary>
		public AccessGroupUnit_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance ;
		}		

		
		public void insert(AccessGroupUnit_rowdata row)
		{
			// The stamp is written back onto the caller's row before the command is built, so
			// afterwards the in-memory row holds the same serverChangeDate that was sent.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is not in the column list, so a new row gets whatever the table
			// supplies for it.
			const string insertSql = @"insert [AccessGroupUnit] (id, [unitFk], [accessGroupFk], [serverChangeDate], [isDeleted]) values(@id, @unitFk, @accessGroupFk, @serverChangeDate, @isDeleted)";
	
			using (var command = GetCommand(insertSql))
			{				
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
				command.AddParameterWithValue("@accessGroupFk", DbType.Guid, nullForNothing(row.accessGroupFk));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				
				DoQuery(command);
			}
		}

		public void update(AccessGroupUnit_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

			const string updateSql = @"update [AccessGroupUnit] set [unitFk] = @unitFk, [accessGroupFk] = @accessGroupFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
	
			using (var command = GetCommand(updateSql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
				command.AddParameterWithValue("@accessGroupFk", DbType.Guid, nullForNothing(row.accessGroupFk));
				// Any value other than 2 is written as 1: a row read with modSyncState 0 is saved
				// as 1, while 2 stays 2.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				
				DoQuery(command);
			}
		}

		/// <summary>
		/// Ordinals are looked up by name once before the loop, so column order in the query does
		/// not matter. The Guid and Boolean columns are read without DBNull checks and must be
		/// non-null.
		/// </summary>
		protected override List<AccessGroupUnit_rowdata> ReadRows(IDataReader reader)
		{
			var result = new List<AccessGroupUnit_rowdata>();

			int idColumnIndex = reader.GetOrdinal("id");
			int unitFkColumnIndex = reader.GetOrdinal("unitFk");
			int accessGroupFkColumnIndex = reader.GetOrdinal("accessGroupFk");
			int modSyncStateColumnIndex = reader.GetOrdinal("modSyncState");
			int serverChangeDateColumnIndex = reader.GetOrdinal("serverChangeDate");
			int isDeletedColumnIndex = reader.GetOrdinal("isDeleted");
			
			while (reader.Read())
			{				
				System.Guid id = reader.GetGuid(idColumnIndex) ;
				int modSyncState = reader.GetInt32(modSyncStateColumnIndex);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumnIndex));

				var row = new AccessGroupUnit_rowdata(id, modSyncState, serverChangeDate);

				row.unitFk = reader.GetGuid(unitFkColumnIndex);;
				row.accessGroupFk = reader.GetGuid(accessGroupFkColumnIndex);;
				row.isDeleted = reader.GetBoolean(isDeletedColumnIndex);;
							
				result.Add(row);
			}

			return result;
		}

        protected override string tableName => "[AccessGroupUnit]";

        protected override string tableNameAlias => "[agu]";

        protected override string standardColumns => " [agu].[id], [agu].[unitFk], [agu].[accessGroupFk], [agu].[modSyncState], [agu].[serverChangeDate], [agu].[isDeleted] ";

        protected override bool isSoftDelete => true;
    }
}
