/*
 * Reads and writes SearchDefinitionAttributeType rows, each of which ties a search type to an
 * attribute type with an order index and a filter flag. Both lookups start from the base select
 * and join AttributeType, with the set lookup also joining AttributeSet. Each appends the
 * orderIndex sort from GetGeneralOrderByString and maps results through ReadRows. insert and
 * update stamp serverChangeDate from the injected clock before binding the columns, and update
 * reduces modSyncState to 1 or 2.
 */
using NodaTime;
using System;
using System.Collections.Generic;
using System.Data;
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
/// Abstract, so callers work with a derived type built on
/// DataAccessBase&lt;SearchDefinitionAttributeType_rowdata&gt;.
/// </summary>
internal abstract class SearchDefinitionAttributeType_dataAccess
    : DataAccessBase<SearchDefinitionAttributeType_rowdata>
{
	/// <summary>
	/// Clock used to stamp serverChangeDate; set once in the constructor.
	/// </summary>
	private readonly IClock clock;

    /// <summary>
    /// A collection of all visible searchDefinitionAttributeType records of the supplied search type.
    /// This is needed to determine what attributes to use as search criteria on a given searchDefinition.
    /// </summary>
    public IReadOnlyList<SearchDefinitionAttributeType_rowdata> GetBySearchType(SearchDefinitionType searchDefinitionType)
    {
        // Keeps only rows that are undeleted, whose attribute type is undeleted and visible, and
        // whose searchType matches. For example, a row pointing at a hidden attribute type is
        // skipped even though its own isDeleted is 0. The order clause begins with a space, so it
        // can follow @searchType directly.
        var sql = $@"{GetBasicSelect()}
                      INNER JOIN AttributeType atype ON atype.id = {tableNameAlias}.attributeTypeFk
                      WHERE {tableNameAlias}.isDeleted = 0
                        AND atype.isDeleted = 0
                        AND atype.isVisible = 1
                        AND {tableNameAlias}.searchType = @searchType" + GetGeneralOrderByString();
        using (var cmd = GetCommand(sql))
        {
            // The enum is bound by its integer value, matching the Int32 searchType column that
            // ReadRows reads with GetInt32.
            cmd.AddParameterWithValue("@searchType", DbType.Int32, (int)searchDefinitionType);
            return doSelectQuery(cmd);
        }
    }

    /// <summary>
    /// Retrieves all defined attribute types for the supplied attributeSetKey.
    /// </summary>
    public IReadOnlyList<SearchDefinitionAttributeType_rowdata> GetRelatedToAttributeSet(Guid attributeSetKey)
    {
        // Follows the attribute type to its attribute set and matches on attributeSetKey, not on
        // the set's id. Unlike GetBySearchType, no isDeleted or isVisible condition is applied
        // here, so this can return rows that GetBySearchType leaves out.
        var sql = $@"{GetBasicSelect()}
                      INNER JOIN AttributeType atype ON atype.id = {tableNameAlias}.attributeTypeFk
                      INNER JOIN AttributeSet aset on aset.id = atype.attributeSetFk
                      WHERE aset.attributeSetKey = @attributeSetKey " + GetGeneralOrderByString();
        using (var cmd = GetCommand(sql))
        {
            // The key is bound as a Guid parameter; a key that matches no set gives an empty list.
            cmd.AddParameterWithValue("@attributeSetKey", DbType.Guid, attributeSetKey);
            return doSelectQuery(cmd);
        }
    }

    /// <summary>
    /// Qualifying orderIndex with the [sdat] alias keeps it unambiguous in the joined queries
    /// above. The leading space lets it be appended after a WHERE condition.
    /// </summary>
    protected override string GetGeneralOrderByString()
    {
        return @" order by " + tableNameAlias +".orderIndex ";
    }

    /// <summary>
    /// A null clock falls back to SystemClock.Instance.
    /// </summary>
    public SearchDefinitionAttributeType_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
    {
        this.clock = clock ?? SystemClock.Instance;
    }

    
    	/// <summary>
    	/// Inserts one row after overwriting the caller's serverChangeDate with the truncated
    	/// current instant. modSyncState is not bound here.
    	/// </summary>
    	public void insert(SearchDefinitionAttributeType_rowdata row)
    	{
    		row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
            string sql = "insert [SearchDefinitionAttributeType] (id, [searchType], [attributeTypeFk], [orderIndex], [isFilter], [isDeleted], [serverChangeDate]) values(@id, @searchType, @attributeTypeFk, @orderIndex, @isFilter, @isDeleted, @serverChangeDate)";
    
    
            using (IDbCommand cmd = GetCommand(sql))
    		{
    			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
    			cmd.AddParameterWithValue("@searchType", DbType.Int32, nullForNothing(row.searchType));
    			cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
    			cmd.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
    			cmd.AddParameterWithValue("@isFilter", DbType.Boolean, nullForNothing(row.isFilter));
    			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
    			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
    
    
                DoQuery(cmd);
    		}
    	}
    
    	/// <summary>
    	/// Replaces every listed column for the matching id, including isDeleted, so marking a row
    	/// deleted goes through this method.
    	/// </summary>
    	public void update(SearchDefinitionAttributeType_rowdata row)
    	{
    		row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
            string sql = "update [SearchDefinitionAttributeType] set [searchType] = @searchType, [attributeTypeFk] = @attributeTypeFk, [orderIndex] = @orderIndex, [isFilter] = @isFilter, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState  where id = @id";
    
            using (IDbCommand cmd = GetCommand(sql))
    		{
    			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
    			cmd.AddParameterWithValue("@searchType", DbType.Int32, nullForNothing(row.searchType));
    			cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
    			cmd.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
    			cmd.AddParameterWithValue("@isFilter", DbType.Boolean, nullForNothing(row.isFilter));
    			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
    			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
    			// A modSyncState of 2 is kept; any other value, such as 0, is stored as 1.
    			cmd.AddParameterWithValue(@"@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
    
    
                DoQuery(cmd);
    		}
    	}

    protected override List<SearchDefinitionAttributeType_rowdata> ReadRows(IDataReader reader)
    {
        List<SearchDefinitionAttributeType_rowdata> output = new List<SearchDefinitionAttributeType_rowdata>();

        // All eight columns are looked up by name before reading, so each result set must include
        // them.
        int
        	ordId = reader.GetOrdinal("id"),
        	ordsearchType = reader.GetOrdinal("searchType"),
        	ordattributeTypeFk = reader.GetOrdinal("attributeTypeFk"),
        	ordorderIndex = reader.GetOrdinal("orderIndex"),
        	ordisFilter = reader.GetOrdinal("isFilter"),
        	ordisDeleted = reader.GetOrdinal("isDeleted"),
        	ordserverChangeDate = reader.GetOrdinal("serverChangeDate"),
        	ordmodSyncState = reader.GetOrdinal("modSyncState");

        var aliases = new List<Tuple<string, int>>();

        while (reader.Read())
        {
        
            Guid storedId = reader.GetGuid(ordId);
            int storedModSyncState = reader.GetInt32(ordmodSyncState);
            var storedServerChangeDate = reader.GetDateTime(ordserverChangeDate).ToInstantFromUtc();
            bool storedDeleted = reader.GetBoolean(ordisDeleted);
            SearchDefinitionAttributeType_rowdata newRow = new SearchDefinitionAttributeType_rowdata(storedId, storedModSyncState, storedServerChangeDate);
        	// None of these columns is checked with IsDBNull, so each must be non-NULL in every
        	// returned row.
        	newRow.searchType = reader.GetInt32(ordsearchType);
        	newRow.attributeTypeFk = reader.GetGuid(ordattributeTypeFk);
        	newRow.orderIndex = reader.GetInt32(ordorderIndex);
        	newRow.isFilter = reader.GetBoolean(ordisFilter);
        	newRow.isDeleted = reader.GetBoolean(ordisDeleted);

            output.Add(newRow);
        }

        // An empty result set gives an empty list rather than null.
        return output;
    }

    protected override string tableName => @"[SearchDefinitionAttributeType]";

    protected override string tableNameAlias => @"[sdat]";

    protected override string standardColumns => @" [sdat].[id], [sdat].[searchType], [sdat].[attributeTypeFk], [sdat].[orderIndex], [sdat].[isFilter], [sdat].[isDeleted], [sdat].[serverChangeDate], [sdat].[modSyncState] ";

    /// <summary>
    /// Declares the table as soft-deleting, matching the isDeleted column that GetBySearchType
    /// filters on.
    /// </summary>
    protected override bool isSoftDelete => true;

}

}
