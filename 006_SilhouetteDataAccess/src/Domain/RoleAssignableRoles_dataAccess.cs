/*
 * Reads and writes RoleAssignableRoles rows, each pairing a role (roleFk) with another role it may
 * assign (assignableRoleFk). Three lookups return read-only lists: by role and by assignable role
 * through GetStandardSelect, and by staff user through a hand-built join on StaffUserRole. All
 * three feed ReadRows, which maps result columns by name. insert and update stamp serverChangeDate
 * from the injected clock before writing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
	internal abstract class RoleAssignableRoles_dataAccess : DataAccessBase<RoleAssignableRoles_rowdata>
	{
		readonly IClock clock;

		#region Select

		public IReadOnlyList<RoleAssignableRoles_rowdata> GetByRole(Guid roleId)
		{
		    string sqlCommand = GetStandardSelect(false, $@"{tableNameAlias}.roleFk = @RoleId");
		    using (var cmd = GetCommand(sqlCommand))
		    {
		        cmd.AddParameterWithValue("@RoleId", DbType.Guid, roleId);
		        return doSelectQuery(cmd);
		    }
		}

	    /// <summary>
	    /// Same as GetByRole but matching assignableRoleFk, giving the roles that may assign the
	    /// given role.
	    /// </summary>
	    public IReadOnlyList<RoleAssignableRoles_rowdata> GetByAssignableRole(Guid assignableRoleId)
		{
		    string sqlCommand = GetStandardSelect(false, $@"{tableNameAlias}.assignableRoleFk = @AssignableRoleId");
		    using (var cmd = GetCommand(sqlCommand))
		    {
		        cmd.AddParameterWithValue("@AssignableRoleId", DbType.Guid, assignableRoleId);
		        return doSelectQuery(cmd);
		    }
		}

	    /// <summary>
	    /// Returns the entries for every role the staff user holds, with both the entry and the
	    /// StaffUserRole link required to have isDeleted = 0; there is no option to include deleted
	    /// rows.
	    /// </summary>
	    public IReadOnlyList<RoleAssignableRoles_rowdata> GetByStaffUser(Guid staffUserId)
	    {
	        // Built from standardColumns, tableName and tableNameAlias, so it expands to "SELECT
	        // [rar].[id], ... FROM [RoleAssignableRoles] [rar] INNER JOIN ..."; if the same role
	        // is linked to the staff user by two StaffUserRole rows, each of its entries appears
	        // twice.
	        string sqlCommand = $@"SELECT {standardColumns} FROM {tableName} {tableNameAlias} INNER JOIN dbo.StaffUserRole sur on sur.roleFk = {tableNameAlias}.roleFk WHERE {tableNameAlias}.isDeleted = 0 AND sur.isDeleted = 0 AND sur.staffUserFk = @StaffUserId";
	        using (var cmd = GetCommand(sqlCommand))
	        {
	            cmd.AddParameterWithValue("@StaffUserId", DbType.Guid, staffUserId);
	            return doSelectQuery(cmd);
	        }
	    }

	    #endregion

		public RoleAssignableRoles_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// With no clock given, NodaTime's system clock is used.
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(RoleAssignableRoles_rowdata row)
		{
		    // The truncated stamp goes onto the row first, so the caller's object matches what is
		    // stored.
		    row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sqlCommand = "insert [RoleAssignableRoles] (id, [roleFk], [assignableRoleFk], [serverChangeDate], [isDeleted]) values(@id, @roleFk, @assignableRoleFk, @serverChangeDate, @isDeleted)";
			using (var cmd = GetCommand(sqlCommand))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@roleFk", DbType.Guid, nullForNothing(row.roleFk));
				cmd.AddParameterWithValue("@assignableRoleFk", DbType.Guid, nullForNothing(row.assignableRoleFk));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}
		
		public void update(RoleAssignableRoles_rowdata row)
		{
		    row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Rewrites both foreign keys, modSyncState, serverChangeDate and isDeleted for the row
			// with this id.
			string sqlCommand = "update [RoleAssignableRoles] set [roleFk] = @roleFk, [assignableRoleFk] = @assignableRoleFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
							 " where id = @id";
			using (var cmd = GetCommand(sqlCommand))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@roleFk", DbType.Guid, nullForNothing(row.roleFk));
				cmd.AddParameterWithValue("@assignableRoleFk", DbType.Guid, nullForNothing(row.assignableRoleFk));
				// Only 2 survives; any other value, such as 0 or 4, is written as 1.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

    	protected override List<RoleAssignableRoles_rowdata> ReadRows(IDataReader reader)
		{
			List<RoleAssignableRoles_rowdata> resultList = new List<RoleAssignableRoles_rowdata>();
			// Ordinals are fetched once by name, which lets GetByStaffUser's joined query and the
			// standard select share this reader.
			int c_id = reader.GetOrdinal("id");
			int c_roleFk = reader.GetOrdinal("roleFk");
			int c_assignableRoleFk = reader.GetOrdinal("assignableRoleFk");
			int c_modSyncState = reader.GetOrdinal("modSyncState");
			int c_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int c_isDeleted = reader.GetOrdinal("isDeleted");

			var expandableColMap = new List<Tuple<string, int>>();

			while(reader.Read())
			{
				Guid id = reader.GetGuid(c_id);
				int modSyncState = reader.GetInt32(c_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(c_serverChangeDate).ToInstantFromUtc();
				bool isDeleted = reader.GetBoolean(c_isDeleted);
				
				// id, modSyncState and serverChangeDate go through the constructor; the other
				// fields are set afterwards.
				var rd = new RoleAssignableRoles_rowdata(id, modSyncState, serverChangeDate) {
					roleFk = reader.GetGuid(c_roleFk),
					assignableRoleFk = reader.GetGuid(c_assignableRoleFk),
					isDeleted = reader.GetBoolean(c_isDeleted),
				};
				
				resultList.Add(rd);
			}

			return resultList;
		}

		protected override string tableName
		{
			get { return "[RoleAssignableRoles]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[rar]"; }
		}

		protected override string standardColumns
		{
			// The [rar] prefix must match tableNameAlias, which the select methods also
			// interpolate into their conditions.
			get { return " [rar].[id], [rar].[roleFk], [rar].[assignableRoleFk], [rar].[modSyncState], [rar].[serverChangeDate], [rar].[isDeleted] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
