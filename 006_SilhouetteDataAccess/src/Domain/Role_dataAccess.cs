/*
 * Reads and writes rows of the Role table on top of DataAccessBase. The query methods build their
 * SQL in one of two ways: from the tableName, tableNameAlias and standardColumns properties, or
 * from their own joins. Each binds its values with AddParameterWithValue and passes the command to
 * doSelectQuery or doSelectOneQuery, and the results come back as Role_rowdata through ReadRows.
 * insert and update stamp serverChangeDate from the injected clock before binding every column, so
 * after either call the caller's row object holds the stored timestamp. Rows are marked deleted
 * through isDeleted rather than removed, and the hand-written queries keep only rows with
 * isDeleted = 0.
 */
using NodaTime;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Dapper;

using Silhouette.Processing;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;

//suppress warning when there is no `partial` modifier
#pragma warning disable 109

namespace Silhouette.DataAccess.Domain
{
/// <summary>
/// Abstract, so callers work with a derived type; it exposes the Role queries through
/// IRole_dataAccess on top of DataAccessBase&lt;Role_rowdata&gt;.
/// </summary>
internal abstract class Role_dataAccess
    : DataAccessBase<Role_rowdata>, IRole_dataAccess
{
	/// <summary>
	/// Source of the serverChangeDate stamp written by insert and update; set once in the
	/// constructor and never reassigned.
	/// </summary>
	private readonly IClock clock;

    /// <summary>
    /// The leading space lets this clause be appended straight after a WHERE condition. The name
    /// column is unqualified, so a query that joins another table with a name column would make it
    /// ambiguous.
    /// </summary>
    protected override string GetGeneralOrderByString()
    {
        return @" order by name";
    }

    public Role_rowdata SelectByName(string name)
    {
        // Expands to the standard column list from [Role] aliased as [r], keeping only undeleted
        // rows. A soft-deleted role with the same name is therefore never returned. The name
        // itself is bound as a parameter and is not formatted into the SQL text.
        string sql = string.Format(@"SELECT {0} FROM {1} {2} WHERE {2}.isDeleted = 0 AND {2}.name = @name", standardColumns, tableName, tableNameAlias);
        using (IDbCommand cmd = GetCommand(sql))
        {
            cmd.AddParameterWithValue("name", DbType.String, name);
            return doSelectOneQuery(cmd);
        }
    }

    /// <summary>
    /// Returns the roles a staff user currently holds by walking StaffUser to StaffUserRole to
    /// Role. The user, the link and the role must all be undeleted, so a soft-deleted user or link
    /// gives an empty list.
    /// </summary>
    public List<Role_rowdata> SelectByUserId(Guid staffUserId)
    {
        // Selects r.* instead of standardColumns; this still maps because ReadRows finds columns
        // by name, but every column ReadRows asks for must exist in Role.
        using (IDbCommand cmd = GetCommand(@"SELECT r.*
                           FROM dbo.StaffUser su
                           JOIN dbo.StaffUserRole sur ON su.id = sur.staffUserFk
                           JOIN dbo.Role r ON r.id = sur.roleFk
                           WHERE su.id = @staffUserId AND
                                 su.isDeleted = 0 AND
                                 sur.isDeleted = 0 AND
                                 r.isDeleted = 0"))
        {
            cmd.AddParameterWithValue("@staffUserId", DbType.Guid, staffUserId);
            return doSelectQuery(cmd);
        }
    }

    /// <summary>
    /// Finds the roles a user may assign. Each role the user holds through StaffUserRole is looked
    /// up in RoleAssignableRoles as roleFk, and the role on the assignableRoleFk side is returned.
    /// DISTINCT collapses repeats: if the user holds roles A and B and both may assign C, C comes
    /// back once. Deleted links, held roles and assignable roles are excluded, and results are
    /// sorted by name.
    /// </summary>
    public List<Role_rowdata> GetAssignableClinicalRolesByUser(Guid staffUserId)
    {
        string sql = $@"SELECT DISTINCT {tableNameAlias}.* FROM Role {tableNameAlias}
        INNER JOIN RoleAssignableRoles sgar on {tableNameAlias}.id = sgar.assignableRoleFk
        INNER JOIN Role r2 on r2.id = sgar.roleFk
        INNER JOIN StaffUserRole sur on r2.id = sur.roleFk
        WHERE sur.staffUserFk = @StaffUserId AND {tableNameAlias}.isdeleted = 0 AND r2.isDeleted = 0 AND sgar.isDeleted = 0 AND sur.isDeleted = 0
        ORDER BY {tableNameAlias}.name";

        using (var cmd = GetCommand(sql))
        {
            cmd.AddParameterWithValue("@StaffUserId", DbType.Guid, staffUserId);
            return doSelectQuery(cmd);
        }
    }

    public List<Role_rowdata> GetHomeUserRoles()
    {
        // The extra condition is qualified with tableNameAlias so that it refers to the Role
        // columns of the standard select.
        string sql = GetStandardSelect(false, $" {tableNameAlias}.type = 1 ");
        using (IDbCommand cmd = GetCommand(sql))
        {
            return doSelectQuery(cmd);
        }
    }

    /// <summary>
    /// A null clock falls back to SystemClock.Instance, so callers may omit it, while a caller that
    /// needs predictable timestamps can pass its own IClock.
    /// </summary>
    public Role_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
    {
        this.clock = clock ?? SystemClock.Instance;
    }

    
    	/// <summary>
    	/// Inserts one new Role row. Any serverChangeDate the caller set on the row is overwritten
    	/// first. modSyncState is not in the column list, so this insert does not set it from the
    	/// row.
    	/// </summary>
    	public void insert(Role_rowdata row)
    	{
    		// Truncation happens before assignment, so the row holds exactly the instant that is
    		// bound below.
    		row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
            string sql = "insert [Role] (id, [name], [description], [productRights], [patientRights], [userRights], [organizationRights], [unitRights], [serverChangeDate], [isDeleted], [forcePasswordReset], [woundRights], [assessmentRights], [orderRights], [type], [imagingRights]) values(@id, @name, @description, @productRights, @patientRights, @userRights, @organizationRights, @unitRights, @serverChangeDate, @isDeleted, @forcePasswordReset, @woundRights, @assessmentRights, @orderRights, @type, @imagingRights)";
    
    
            using (IDbCommand cmd = GetCommand(sql))
    		{
    			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
    			cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
    			cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
    			cmd.AddParameterWithValue("@productRights", DbType.Int16, nullForNothing(row.productRights));
    			// patientRights is bound as Int32 while the other rights columns are Int16,
    			// matching ReadRows, which reads it with GetInt32.
    			cmd.AddParameterWithValue("@patientRights", DbType.Int32, nullForNothing(row.patientRights));
    			cmd.AddParameterWithValue("@userRights", DbType.Int16, nullForNothing(row.userRights));
    			cmd.AddParameterWithValue("@organizationRights", DbType.Int16, nullForNothing(row.organizationRights));
    			cmd.AddParameterWithValue("@unitRights", DbType.Int16, nullForNothing(row.unitRights));
    			// The instant is sent as a UTC DateTime; ReadRows turns it back with
    			// ToInstantFromUtc, so the round trip keeps the same instant.
    			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
    			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
    			cmd.AddParameterWithValue("@forcePasswordReset", DbType.Boolean, nullForNothing(row.forcePasswordReset));
    			cmd.AddParameterWithValue("@woundRights", DbType.Int16, nullForNothing(row.woundRights));
    			cmd.AddParameterWithValue("@assessmentRights", DbType.Int16, nullForNothing(row.assessmentRights));
    			cmd.AddParameterWithValue("@orderRights", DbType.Int16, nullForNothing(row.orderRights));
    			cmd.AddParameterWithValue("@type", DbType.Int16, nullForNothing(row.type));
    			cmd.AddParameterWithValue("@imagingRights", DbType.Int16, nullForNothing(row.imagingRights));
    
    
                DoQuery(cmd);
    		}
    	}
    
    	/// <summary>
    	/// Overwrites every listed column of the row whose id matches, including isDeleted, so a
    	/// soft delete is an update with isDeleted set. An id that matches no row changes nothing
    	/// in the table.
    	/// </summary>
    	public void update(Role_rowdata row)
    	{
    		row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
            string sql = "update [Role] set [name] = @name, [description] = @description, [productRights] = @productRights, [patientRights] = @patientRights, [userRights] = @userRights, [organizationRights] = @organizationRights, [unitRights] = @unitRights, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [isDeleted] = @isDeleted, [forcePasswordReset] = @forcePasswordReset, [woundRights] = @woundRights, [assessmentRights] = @assessmentRights, [orderRights] = @orderRights, [type] = @type, [imagingRights] = @imagingRights  where id = @id";
    
            using (IDbCommand cmd = GetCommand(sql))
    		{
    			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
    			cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
    			cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
    			cmd.AddParameterWithValue("@productRights", DbType.Int16, nullForNothing(row.productRights));
    			cmd.AddParameterWithValue("@patientRights", DbType.Int32, nullForNothing(row.patientRights));
    			cmd.AddParameterWithValue("@userRights", DbType.Int16, nullForNothing(row.userRights));
    			cmd.AddParameterWithValue("@organizationRights", DbType.Int16, nullForNothing(row.organizationRights));
    			cmd.AddParameterWithValue("@unitRights", DbType.Int16, nullForNothing(row.unitRights));
    			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
    			// Only a modSyncState of 2 is kept; any other value is written as 1, so for
    			// example 0 or 3 on the row becomes 1 in the table.
    			cmd.AddParameterWithValue(@"@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
    			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
    			cmd.AddParameterWithValue("@forcePasswordReset", DbType.Boolean, nullForNothing(row.forcePasswordReset));
    			cmd.AddParameterWithValue("@woundRights", DbType.Int16, nullForNothing(row.woundRights));
    			cmd.AddParameterWithValue("@assessmentRights", DbType.Int16, nullForNothing(row.assessmentRights));
    			cmd.AddParameterWithValue("@orderRights", DbType.Int16, nullForNothing(row.orderRights));
    			cmd.AddParameterWithValue("@type", DbType.Int16, nullForNothing(row.type));
    			cmd.AddParameterWithValue("@imagingRights", DbType.Int16, nullForNothing(row.imagingRights));
    
    
                DoQuery(cmd);
    		}
    	}

    /// <summary>
    /// Column ordinals are looked up once before the loop, so every result set passed in must
    /// contain all of these columns by name. id, modSyncState and serverChangeDate go through the
    /// row constructor, and the remaining fields are assigned afterwards.
    /// </summary>
    protected override List<Role_rowdata> ReadRows(IDataReader reader)
    {
        List<Role_rowdata> output = new List<Role_rowdata>();

        int
        	ordId = reader.GetOrdinal("id"),
        	ordname = reader.GetOrdinal("name"),
        	orddescription = reader.GetOrdinal("description"),
        	ordproductRights = reader.GetOrdinal("productRights"),
        	ordpatientRights = reader.GetOrdinal("patientRights"),
        	orduserRights = reader.GetOrdinal("userRights"),
        	ordorganizationRights = reader.GetOrdinal("organizationRights"),
        	ordunitRights = reader.GetOrdinal("unitRights"),
        	ordserverChangeDate = reader.GetOrdinal("serverChangeDate"),
        	ordmodSyncState = reader.GetOrdinal("modSyncState"),
        	ordisDeleted = reader.GetOrdinal("isDeleted"),
        	ordforcePasswordReset = reader.GetOrdinal("forcePasswordReset"),
        	ordwoundRights = reader.GetOrdinal("woundRights"),
        	ordassessmentRights = reader.GetOrdinal("assessmentRights"),
        	ordorderRights = reader.GetOrdinal("orderRights"),
        	ordtype = reader.GetOrdinal("type"),
        	ordimagingRights = reader.GetOrdinal("imagingRights");

        var aliases = new List<Tuple<string, int>>();

        while (reader.Read())
        {
        
            Guid storedId = reader.GetGuid(ordId);
            int storedModSyncState = reader.GetInt32(ordmodSyncState);
            var storedServerChangeDate = reader.GetDateTime(ordserverChangeDate).ToInstantFromUtc();
            bool storedDeleted = reader.GetBoolean(ordisDeleted);
            Role_rowdata newRow = new Role_rowdata(storedId, storedModSyncState, storedServerChangeDate);
        	// These columns are read with GetString, GetInt16, GetInt32 and GetBoolean and no
        	// IsDBNull check, so none of them may be NULL in a returned row.
        	newRow.name = reader.GetString(ordname);
        	newRow.description = reader.GetString(orddescription);
        	newRow.productRights = reader.GetInt16(ordproductRights);
        	newRow.patientRights = reader.GetInt32(ordpatientRights);
        	newRow.userRights = reader.GetInt16(orduserRights);
        	newRow.organizationRights = reader.GetInt16(ordorganizationRights);
        	newRow.unitRights = reader.GetInt16(ordunitRights);
        	newRow.isDeleted = reader.GetBoolean(ordisDeleted);
        	newRow.forcePasswordReset = reader.GetBoolean(ordforcePasswordReset);
        	newRow.woundRights = reader.GetInt16(ordwoundRights);
        	newRow.assessmentRights = reader.GetInt16(ordassessmentRights);
        	newRow.orderRights = reader.GetInt16(ordorderRights);
        	newRow.type = reader.GetInt16(ordtype);
        	newRow.imagingRights = reader.GetInt16(ordimagingRights);

            output.Add(newRow);
        }

        // An empty result set gives an empty list, not null.
        return output;
    }

    protected override string tableName => @"[Role]";

    protected override string tableNameAlias => @"[r]";

    /// <summary>
    /// Column order does not matter to ReadRows, which looks columns up by name; what matters is
    /// that all columns it reads are listed here.
    /// </summary>
    protected override string standardColumns => @" [r].[id], [r].[name], [r].[description], [r].[productRights], [r].[patientRights], [r].[userRights], [r].[organizationRights], [r].[unitRights], [r].[serverChangeDate], [r].[modSyncState], [r].[isDeleted], [r].[forcePasswordReset], [r].[woundRights], [r].[assessmentRights], [r].[orderRights], [r].[type], [r].[imagingRights] ";

    /// <summary>
    /// Declares the table as soft-deleting, matching the isDeleted column that insert and update
    /// write.
    /// </summary>
    protected override bool isSoftDelete => true;

}

}
