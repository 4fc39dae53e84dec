/*
 * Stores and loads rows of the SurfaceModelMatchingResults table as
 * SurfaceModelMatchingResults_rowdata objects on top of DataAccessBase. insert and update stamp
 * serverChangeDate from the clock onto the row, bind its fields as parameters and run the
 * statement with DoQuery. ReadRows reverses this, building one row object per reader record. The
 * property overrides give the base class the table, the [smmr] alias and the seven columns.
 */
#pragma warning disable CS1591
#pragma warning disable CS0612
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

#endregion

namespace Silhouette.DataAccess.Domain
{
	internal abstract class SurfaceModelMatchingResults_dataAccess : DataAccessBase<Silhouette.DataAccess.Domain.RowClasses.SurfaceModelMatchingResults_rowdata>
	{
		/// <summary>
		/// Gives insert and update the current time for serverChangeDate.
		/// </summary>
		private readonly IClock clock;

		public SurfaceModelMatchingResults_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// A null argument selects the system clock.
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(Silhouette.DataAccess.Domain.RowClasses.SurfaceModelMatchingResults_rowdata row)
		{
			// The caller's row receives the stamped value, so it matches what is sent as
			// @serverChangeDate.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Six columns are inserted, listed in the same order as their values; modSyncState is
			// left out.
			String sql = "insert [SurfaceModelMatchingResults] (id, [surfaceModelImageSetFk], [camera], [pointCloud], [serverChangeDate], [isDeleted]) values(@id, @surfaceModelImageSetFk, @camera, @pointCloud, @serverChangeDate, @isDeleted)";
			using (IDbCommand command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@surfaceModelImageSetFk", DbType.Guid, nullForNothing(row.surfaceModelImageSetFk));
				command.AddParameterWithValue("@camera", DbType.String, nullForNothing(row.camera));
				// Both camera and pointCloud are bound as strings and read back with GetString.
				command.AddParameterWithValue("@pointCloud", DbType.String, nullForNothing(row.pointCloud));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(command);
			}
		}
		public void update(Silhouette.DataAccess.Domain.RowClasses.SurfaceModelMatchingResults_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// The where clause selects the row by id, and every other column, including
			// modSyncState, is overwritten from the row object.
			String sql = "update [SurfaceModelMatchingResults] set [surfaceModelImageSetFk] = @surfaceModelImageSetFk, [camera] = @camera, [pointCloud] = @pointCloud, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " + " where id = @id";
			using (IDbCommand command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@surfaceModelImageSetFk", DbType.Guid, nullForNothing(row.surfaceModelImageSetFk));
				command.AddParameterWithValue("@camera", DbType.String, nullForNothing(row.camera));
				command.AddParameterWithValue("@pointCloud", DbType.String, nullForNothing(row.pointCloud));
				// Values other than 2 are written as 1; for example, 0 becomes 1 and 2 stays 2.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(command);
			}
		}

		protected override List<SurfaceModelMatchingResults_rowdata> ReadRows(IDataReader reader)
		{
			List<SurfaceModelMatchingResults_rowdata> result = new List<SurfaceModelMatchingResults_rowdata>();
			// Ordinals are resolved once, before the loop; each name must appear in the result, as
			// it does in standardColumns.
			Int32 ordinal_id = reader.GetOrdinal("id");
			Int32 ordinal_surfaceModelImageSetFk = reader.GetOrdinal("surfaceModelImageSetFk");
			Int32 ordinal_camera = reader.GetOrdinal("camera");
			Int32 ordinal_pointCloud = reader.GetOrdinal("pointCloud");
			Int32 ordinal_modSyncState = reader.GetOrdinal("modSyncState");
			Int32 ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			Int32 ordinal_isDeleted = reader.GetOrdinal("isDeleted");
			List<Tuple<String, Int32>> info = new List<Tuple<String, Int32>>();
			while (reader.Read())
			{
				Guid id = reader.GetGuid(ordinal_id);
				Int32 modSyncState = reader.GetInt32(ordinal_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(ordinal_serverChangeDate).ToInstantFromUtc();
				Boolean isDeleted = reader.GetBoolean(ordinal_isDeleted);
				// The constructor receives id, modSyncState and the serverChangeDate converted
				// from UTC; the other fields are assigned after it.
				SurfaceModelMatchingResults_rowdata rowdata = new SurfaceModelMatchingResults_rowdata(id, modSyncState, serverChangeDate);
				// camera and pointCloud are read as null when the column is null. A database null in
				// surfaceModelImageSetFk or isDeleted makes the read throw,
				// even though the write path can pass nulls.
				rowdata.surfaceModelImageSetFk = reader.GetGuid(ordinal_surfaceModelImageSetFk);
				rowdata.camera = reader.IsDBNull(ordinal_camera) ? null : reader.GetString(ordinal_camera);
				rowdata.pointCloud = reader.IsDBNull(ordinal_pointCloud) ? null : reader.GetString(ordinal_pointCloud);
				rowdata.isDeleted = reader.GetBoolean(ordinal_isDeleted);
				result.Add(rowdata);
			}
			return result;
		}
		protected override String tableName { get { return "[SurfaceModelMatchingResults]"; } }
		protected override String tableNameAlias { get { return "[smmr]"; } }
		/// <summary>
		/// These seven columns, prefixed with the [smmr] alias, are the names ReadRows looks up, so
		/// a change to one list needs the same change in the other.
		/// </summary>
		protected override String standardColumns { get { return " [smmr].[id], [smmr].[surfaceModelImageSetFk], [smmr].[camera], [smmr].[pointCloud], [smmr].[modSyncState], [smmr].[serverChangeDate], [smmr].[isDeleted] "; } }
		/// <summary>
		/// Returns true, in line with the isDeleted column that both write methods set.
		/// </summary>
		protected override Boolean isSoftDelete { get { return true; } }
	}

}
