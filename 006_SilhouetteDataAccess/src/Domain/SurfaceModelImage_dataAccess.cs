/*
 * Reads and writes the SurfaceModelImage table through SurfaceModelImage_rowdata objects on top of
 * DataAccessBase. Before building its statement, insert or update stamps the caller's row with a
 * serverChangeDate from the clock. It then binds each column as a typed parameter and runs the
 * statement through GetCommand and DoQuery. ReadRows resolves the column ordinals once and then
 * turns each reader record into a row object. The overrides at the end give the base class the
 * table, the [smi] alias and the column list these methods expect.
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
	internal abstract class SurfaceModelImage_dataAccess : DataAccessBase<Silhouette.DataAccess.Domain.RowClasses.SurfaceModelImage_rowdata>
	{
		/// <summary>
		/// Supplies the current instant for serverChangeDate on both write paths.
		/// </summary>
		private readonly IClock clock;

		public SurfaceModelImage_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// Without a clock argument the system clock is used; passing one lets callers control
			// the stamped time.
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(Silhouette.DataAccess.Domain.RowClasses.SurfaceModelImage_rowdata row)
		{
			// The row's serverChangeDate is replaced before the SQL runs, so the caller's object
			// ends up holding exactly the value that is stored.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Ten columns are inserted; modSyncState is absent here but is set by update.
			String sql = "insert [SurfaceModelImage] (id, [surfaceModelImageSetFk], [imageIndex], [state], [overridenParameters], [processResult], [errorLog], [serverChangeDate], [isDeleted], [featureExtractionJobId]) values(@id, @surfaceModelImageSetFk, @imageIndex, @state, @overridenParameters, @processResult, @errorLog, @serverChangeDate, @isDeleted, @featureExtractionJobId)";
			using (IDbCommand command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@surfaceModelImageSetFk", DbType.Guid, nullForNothing(row.surfaceModelImageSetFk));
				// imageIndex is bound as Int32 and read back with GetInt32, so the two must change
				// together.
				command.AddParameterWithValue("@imageIndex", DbType.Int32, nullForNothing(row.imageIndex));
				command.AddParameterWithValue("@state", DbType.Int32, nullForNothing(row.state));
				command.AddParameterWithValue("@overridenParameters", DbType.String, nullForNothing(row.overridenParameters));
				command.AddParameterWithValue("@processResult", DbType.Binary, nullForNothing(row.processResult));
				command.AddParameterWithValue("@errorLog", DbType.String, nullForNothing(row.errorLog));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@featureExtractionJobId", DbType.String, nullForNothing(row.featureExtractionJobId));
				DoQuery(command);
			}
		}
		public void update(Silhouette.DataAccess.Domain.RowClasses.SurfaceModelImage_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Each column but id is rewritten from the row object; the where clause matches the
			// row by id alone.
			String sql = "update [SurfaceModelImage] set [surfaceModelImageSetFk] = @surfaceModelImageSetFk, [imageIndex] = @imageIndex, [state] = @state, [overridenParameters] = @overridenParameters, [processResult] = @processResult, [errorLog] = @errorLog, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [featureExtractionJobId] = @featureExtractionJobId " + " where id = @id";
			using (IDbCommand command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@surfaceModelImageSetFk", DbType.Guid, nullForNothing(row.surfaceModelImageSetFk));
				command.AddParameterWithValue("@imageIndex", DbType.Int32, nullForNothing(row.imageIndex));
				command.AddParameterWithValue("@state", DbType.Int32, nullForNothing(row.state));
				command.AddParameterWithValue("@overridenParameters", DbType.String, nullForNothing(row.overridenParameters));
				command.AddParameterWithValue("@processResult", DbType.Binary, nullForNothing(row.processResult));
				command.AddParameterWithValue("@errorLog", DbType.String, nullForNothing(row.errorLog));
				// Any modSyncState other than 2 is written as 1; for example, 0 becomes 1 and 2
				// stays 2.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@featureExtractionJobId", DbType.String, nullForNothing(row.featureExtractionJobId));
				DoQuery(command);
			}
		}

		protected override List<SurfaceModelImage_rowdata> ReadRows(IDataReader reader)
		{
			List<SurfaceModelImage_rowdata> result = new List<SurfaceModelImage_rowdata>();
			// Each of these names must be present in the result set, which standardColumns lists.
			// The ordinals are fetched once so the loop reads by position.
			Int32 ordinal_id = reader.GetOrdinal("id");
			Int32 ordinal_surfaceModelImageSetFk = reader.GetOrdinal("surfaceModelImageSetFk");
			Int32 ordinal_imageIndex = reader.GetOrdinal("imageIndex");
			Int32 ordinal_state = reader.GetOrdinal("state");
			Int32 ordinal_overridenParameters = reader.GetOrdinal("overridenParameters");
			Int32 ordinal_processResult = reader.GetOrdinal("processResult");
			Int32 ordinal_errorLog = reader.GetOrdinal("errorLog");
			Int32 ordinal_modSyncState = reader.GetOrdinal("modSyncState");
			Int32 ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			Int32 ordinal_isDeleted = reader.GetOrdinal("isDeleted");
			Int32 ordinal_featureExtractionJobId = reader.GetOrdinal("featureExtractionJobId");
			List<Tuple<String, Int32>> info = new List<Tuple<String, Int32>>();
			while (reader.Read())
			{
				// The constructor takes id, modSyncState and serverChangeDate; the stored UTC
				// DateTime becomes an Instant through ToInstantFromUtc.
				Guid id = reader.GetGuid(ordinal_id);
				Int32 modSyncState = reader.GetInt32(ordinal_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(ordinal_serverChangeDate).ToInstantFromUtc();
				Boolean isDeleted = reader.GetBoolean(ordinal_isDeleted);
				SurfaceModelImage_rowdata rowdata = new SurfaceModelImage_rowdata(id, modSyncState, serverChangeDate);
				// surfaceModelImageSetFk, imageIndex, state and isDeleted are read with no
				// IsDBNull test. Four columns are tested: overridenParameters, processResult,
				// errorLog and featureExtractionJobId, and each maps a database null to null on
				// the row.
				rowdata.surfaceModelImageSetFk = reader.GetGuid(ordinal_surfaceModelImageSetFk);
				rowdata.imageIndex = reader.GetInt32(ordinal_imageIndex);
				rowdata.state = reader.GetInt32(ordinal_state);
				if (reader.IsDBNull(ordinal_overridenParameters))
					rowdata.overridenParameters = null;
				else
					rowdata.overridenParameters = reader.GetString(ordinal_overridenParameters);
				if (reader.IsDBNull(ordinal_processResult))
					rowdata.processResult = null;
				else
					rowdata.processResult = getBytes(reader, ordinal_processResult);
				if (reader.IsDBNull(ordinal_errorLog))
					rowdata.errorLog = null;
				else
					rowdata.errorLog = reader.GetString(ordinal_errorLog);
				rowdata.isDeleted = reader.GetBoolean(ordinal_isDeleted);
				if (reader.IsDBNull(ordinal_featureExtractionJobId))
					rowdata.featureExtractionJobId = null;
				else
					rowdata.featureExtractionJobId = reader.GetString(ordinal_featureExtractionJobId);
				result.Add(rowdata);
			}
			return result;
		}
		protected override String tableName { get { return "[SurfaceModelImage]"; } }
		protected override String tableNameAlias { get { return "[smi]"; } }
		/// <summary>
		/// These eleven columns, each prefixed with the [smi] alias, match the names ReadRows looks
		/// up, so all three must be kept in step.
		/// </summary>
		protected override String standardColumns { get { return " [smi].[id], [smi].[surfaceModelImageSetFk], [smi].[imageIndex], [smi].[state], [smi].[overridenParameters], [smi].[processResult], [smi].[errorLog], [smi].[modSyncState], [smi].[serverChangeDate], [smi].[isDeleted], [smi].[featureExtractionJobId] "; } }
		/// <summary>
		/// Returns true, which fits the isDeleted flag written by both insert and update.
		/// </summary>
		protected override Boolean isSoftDelete { get { return true; } }
	}

}
