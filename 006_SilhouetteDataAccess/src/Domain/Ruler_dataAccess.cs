/*
 * Reads and writes Ruler rows. Each row is tied to an image capture through imageCaptureFk and
 * carries a binary points value and an optional length. SelectByImageCapture builds on the base
 * standard select and maps its results through ReadRows. insert and update stamp serverChangeDate
 * from the clock before binding all columns, and update also reduces modSyncState to 1 or 2.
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
/// Abstract, so callers work with a derived type built on DataAccessBase&lt;Ruler_rowdata&gt;.
/// </summary>
internal abstract class Ruler_dataAccess
    : DataAccessBase<Ruler_rowdata>
{
	private readonly IClock clock;

    public List<Ruler_rowdata> SelectByImageCapture(Guid imageCaptureId)
    {
        // Returns every ruler whose imageCaptureFk matches the id; a capture with no rulers gives
        // an empty list.
        using (IDbCommand cmd = GetCommand(GetStandardSelect(false, @" imageCaptureFk = @imageCaptureId ")))
        {
            cmd.AddParameterWithValue("@imageCaptureId", DbType.Guid, imageCaptureId);
            return doSelectQuery(cmd);
        }
    }

    /// <summary>
    /// A null clock falls back to SystemClock.Instance; passing an IClock gives control over the
    /// stamped times.
    /// </summary>
    public Ruler_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
    {
        this.clock = clock ?? SystemClock.Instance;
    }

    
    	public void insert(Ruler_rowdata row)
    	{
    		// Overwrites the caller's serverChangeDate so the row holds the truncated instant that
    		// is bound below.
    		row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
            // modSyncState is not in the column list, so the insert does not set it from the row.
            string sql = "insert [Ruler] (id, [points], [serverChangeDate], [isDeleted], [imageCaptureFk], [length]) values(@id, @points, @serverChangeDate, @isDeleted, @imageCaptureFk, @length)";
    
    
            using (IDbCommand cmd = GetCommand(sql))
    		{
    			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
    			// points is bound as binary, and ReadRows reads it back with getBytes.
    			cmd.AddParameterWithValue("@points", DbType.Binary, nullForNothing(row.points));
    			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
    			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
    			cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
    			cmd.AddParameterWithValue("@length", DbType.Double, nullForNothing(row.length));
    
    
                DoQuery(cmd);
    		}
    	}
    
    	/// <summary>
    	/// Replaces every listed column for the matching id, including imageCaptureFk, so an update
    	/// can move a ruler to another capture or mark it deleted.
    	/// </summary>
    	public void update(Ruler_rowdata row)
    	{
    		row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();
            string sql = "update [Ruler] set [points] = @points, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [imageCaptureFk] = @imageCaptureFk, [length] = @length  where id = @id";
    
            using (IDbCommand cmd = GetCommand(sql))
    		{
    			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
    			cmd.AddParameterWithValue("@points", DbType.Binary, nullForNothing(row.points));
    			// A modSyncState of 2 is kept; any other value is stored as 1.
    			cmd.AddParameterWithValue(@"@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
    			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
    			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
    			cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
    			cmd.AddParameterWithValue("@length", DbType.Double, nullForNothing(row.length));
    
    
                DoQuery(cmd);
    		}
    	}

    protected override List<Ruler_rowdata> ReadRows(IDataReader reader)
    {
        List<Ruler_rowdata> output = new List<Ruler_rowdata>();

        // Ordinals are resolved once by name, so every result set must contain all seven columns.
        int
        	ordId = reader.GetOrdinal("id"),
        	ordpoints = reader.GetOrdinal("points"),
        	ordmodSyncState = reader.GetOrdinal("modSyncState"),
        	ordserverChangeDate = reader.GetOrdinal("serverChangeDate"),
        	ordisDeleted = reader.GetOrdinal("isDeleted"),
        	ordimageCaptureFk = reader.GetOrdinal("imageCaptureFk"),
        	ordlength = reader.GetOrdinal("length");

        var aliases = new List<Tuple<string, int>>();

        while (reader.Read())
        {
        
            Guid storedId = reader.GetGuid(ordId);
            int storedModSyncState = reader.GetInt32(ordmodSyncState);
            var storedServerChangeDate = reader.GetDateTime(ordserverChangeDate).ToInstantFromUtc();
            bool storedDeleted = reader.GetBoolean(ordisDeleted);
            Ruler_rowdata newRow = new Ruler_rowdata(storedId, storedModSyncState, storedServerChangeDate);
        	newRow.points = getBytes(reader, ordpoints);
        	newRow.isDeleted = reader.GetBoolean(ordisDeleted);
        	// imageCaptureFk is read with GetGuid and no NULL check, so it must be non-NULL.
        	newRow.imageCaptureFk = reader.GetGuid(ordimageCaptureFk);
        	// length is the nullable column: a NULL becomes a null double?, otherwise the stored
        	// double is used.
        	newRow.length = reader.IsDBNull(ordlength) ? default(double?) : reader.GetDouble(ordlength);

            output.Add(newRow);
        }

        return output;
    }

    protected override string tableName => @"[Ruler]";

    protected override string tableNameAlias => @"[r]";

    /// <summary>
    /// ReadRows finds columns by name, so the order here does not matter, but each column it reads
    /// must appear.
    /// </summary>
    protected override string standardColumns => @" [r].[id], [r].[points], [r].[modSyncState], [r].[serverChangeDate], [r].[isDeleted], [r].[imageCaptureFk], [r].[length] ";

    protected override bool isSoftDelete => true;

}

}
