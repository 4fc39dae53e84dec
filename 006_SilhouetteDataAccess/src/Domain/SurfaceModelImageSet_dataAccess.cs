/*
 * Moves rows of the SurfaceModelImageSet table between the database and
 * SurfaceModelImageSet_rowdata objects, building on DataAccessBase. The insert and update methods
 * first stamp the row's serverChangeDate from the injected clock, then fill a parameterised
 * statement from GetCommand and run it with DoQuery. ReadRows goes the other way: it builds one
 * row object per reader record, setting the key fields through the constructor and assigning the
 * rest afterwards. The property overrides at the end supply the base class with the table name,
 * alias and column list that match these statements.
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
	internal abstract class SurfaceModelImageSet_dataAccess : DataAccessBase<Silhouette.DataAccess.Domain.RowClasses.SurfaceModelImageSet_rowdata>
	{
		/// <summary>
		/// Source of the current time for serverChangeDate; insert and update both read it.
		/// </summary>
		private readonly IClock clock;

		public SurfaceModelImageSet_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// A null clock falls back to the system clock, so callers pass one only when they need
			// a fixed or controlled time.
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(Silhouette.DataAccess.Domain.RowClasses.SurfaceModelImageSet_rowdata row)
		{
			// The stamp is written onto the caller's row before the SQL runs, so afterwards the
			// object holds the same truncated value that is sent as @serverChangeDate. Any
			// serverChangeDate the caller set is overwritten.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// The column list and the values list must stay in the same order. Unlike update,
			// insert does not write modSyncState.
			String sql = "insert [SurfaceModelImageSet] (id, [state], [mainImageFk], [surfaceModelVersionFk], [fiducialTypeFk], [overridenParameters], [processResult], [errorLog], [serverChangeDate], [isDeleted], [processResultCode], [acceptedByUser], [mainImageRotation], [featureMatchingJobId]) values(@id, @state, @mainImageFk, @surfaceModelVersionFk, @fiducialTypeFk, @overridenParameters, @processResult, @errorLog, @serverChangeDate, @isDeleted, @processResultCode, @acceptedByUser, @mainImageRotation, @featureMatchingJobId)";
			using (IDbCommand command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@state", DbType.Int32, nullForNothing(row.state));
				command.AddParameterWithValue("@mainImageFk", DbType.Guid, nullForNothing(row.mainImageFk));
				command.AddParameterWithValue("@surfaceModelVersionFk", DbType.Guid, nullForNothing(row.surfaceModelVersionFk));
				command.AddParameterWithValue("@fiducialTypeFk", DbType.Guid, nullForNothing(row.fiducialTypeFk));
				command.AddParameterWithValue("@overridenParameters", DbType.String, nullForNothing(row.overridenParameters));
				command.AddParameterWithValue("@processResult", DbType.Binary, nullForNothing(row.processResult));
				command.AddParameterWithValue("@errorLog", DbType.String, nullForNothing(row.errorLog));
				// Besides id, serverChangeDate is the only value that skips nullForNothing. It is
				// converted to a UTC DateTime, the counterpart of ToInstantFromUtc in ReadRows.
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@processResultCode", DbType.Int32, nullForNothing(row.processResultCode));
				command.AddParameterWithValue("@acceptedByUser", DbType.Boolean, nullForNothing(row.acceptedByUser));
				// Rotation is sent as Int16 and read back with GetInt16, so the two types must
				// change together.
				command.AddParameterWithValue("@mainImageRotation", DbType.Int16, nullForNothing(row.mainImageRotation));
				command.AddParameterWithValue("@featureMatchingJobId", DbType.String, nullForNothing(row.featureMatchingJobId));
				DoQuery(command);
			}
		}
		public void update(Silhouette.DataAccess.Domain.RowClasses.SurfaceModelImageSet_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Every column except id is overwritten. A field the caller left unset on the row is
			// written as it stands rather than kept from the stored row.
			String sql = "update [SurfaceModelImageSet] set [state] = @state, [mainImageFk] = @mainImageFk, [surfaceModelVersionFk] = @surfaceModelVersionFk, [fiducialTypeFk] = @fiducialTypeFk, [overridenParameters] = @overridenParameters, [processResult] = @processResult, [errorLog] = @errorLog, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [processResultCode] = @processResultCode, [acceptedByUser] = @acceptedByUser, [mainImageRotation] = @mainImageRotation, [featureMatchingJobId] = @featureMatchingJobId " + " where id = @id";
			using (IDbCommand command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@state", DbType.Int32, nullForNothing(row.state));
				command.AddParameterWithValue("@mainImageFk", DbType.Guid, nullForNothing(row.mainImageFk));
				command.AddParameterWithValue("@surfaceModelVersionFk", DbType.Guid, nullForNothing(row.surfaceModelVersionFk));
				command.AddParameterWithValue("@fiducialTypeFk", DbType.Guid, nullForNothing(row.fiducialTypeFk));
				command.AddParameterWithValue("@overridenParameters", DbType.String, nullForNothing(row.overridenParameters));
				command.AddParameterWithValue("@processResult", DbType.Binary, nullForNothing(row.processResult));
				command.AddParameterWithValue("@errorLog", DbType.String, nullForNothing(row.errorLog));
				// Any modSyncState other than 2 is written as 1: a row holding 0 or 3 is stored as
				// 1, while 2 stays 2.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@processResultCode", DbType.Int32, nullForNothing(row.processResultCode));
				command.AddParameterWithValue("@acceptedByUser", DbType.Boolean, nullForNothing(row.acceptedByUser));
				command.AddParameterWithValue("@mainImageRotation", DbType.Int16, nullForNothing(row.mainImageRotation));
				command.AddParameterWithValue("@featureMatchingJobId", DbType.String, nullForNothing(row.featureMatchingJobId));
				DoQuery(command);
			}
		}

		protected override List<SurfaceModelImageSet_rowdata> ReadRows(IDataReader reader)
		{
			List<SurfaceModelImageSet_rowdata> result = new List<SurfaceModelImageSet_rowdata>();
			// Ordinals are looked up once, before the loop. Each name must be present in the
			// query's result, which standardColumns provides, or the lookup fails before any row
			// is read.
			Int32 ordinal_id = reader.GetOrdinal("id");
			Int32 ordinal_state = reader.GetOrdinal("state");
			Int32 ordinal_mainImageFk = reader.GetOrdinal("mainImageFk");
			Int32 ordinal_surfaceModelVersionFk = reader.GetOrdinal("surfaceModelVersionFk");
			Int32 ordinal_fiducialTypeFk = reader.GetOrdinal("fiducialTypeFk");
			Int32 ordinal_overridenParameters = reader.GetOrdinal("overridenParameters");
			Int32 ordinal_processResult = reader.GetOrdinal("processResult");
			Int32 ordinal_errorLog = reader.GetOrdinal("errorLog");
			Int32 ordinal_modSyncState = reader.GetOrdinal("modSyncState");
			Int32 ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			Int32 ordinal_isDeleted = reader.GetOrdinal("isDeleted");
			Int32 ordinal_processResultCode = reader.GetOrdinal("processResultCode");
			Int32 ordinal_acceptedByUser = reader.GetOrdinal("acceptedByUser");
			Int32 ordinal_mainImageRotation = reader.GetOrdinal("mainImageRotation");
			Int32 ordinal_featureMatchingJobId = reader.GetOrdinal("featureMatchingJobId");
			List<Tuple<String, Int32>> info = new List<Tuple<String, Int32>>();
			while (reader.Read())
			{
				// id, modSyncState and serverChangeDate go through the row constructor;
				// ToInstantFromUtc turns the stored UTC DateTime into an Instant.
				Guid id = reader.GetGuid(ordinal_id);
				Int32 modSyncState = reader.GetInt32(ordinal_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(ordinal_serverChangeDate).ToInstantFromUtc();
				Boolean isDeleted = reader.GetBoolean(ordinal_isDeleted);
				SurfaceModelImageSet_rowdata rowdata = new SurfaceModelImageSet_rowdata(id, modSyncState, serverChangeDate);
				// state here, and surfaceModelVersionFk, fiducialTypeFk, isDeleted, acceptedByUser
				// and mainImageRotation below, are read with no IsDBNull test. The other six
				// columns map a database null to null on the row.
				rowdata.state = reader.GetInt32(ordinal_state);
				if (reader.IsDBNull(ordinal_mainImageFk))
					rowdata.mainImageFk = null;
				else
					rowdata.mainImageFk = reader.GetGuid(ordinal_mainImageFk);
				rowdata.surfaceModelVersionFk = reader.GetGuid(ordinal_surfaceModelVersionFk);
				rowdata.fiducialTypeFk = reader.GetGuid(ordinal_fiducialTypeFk);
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
				if (reader.IsDBNull(ordinal_processResultCode))
					rowdata.processResultCode = null;
				else
					rowdata.processResultCode = reader.GetInt32(ordinal_processResultCode);
				rowdata.acceptedByUser = reader.GetBoolean(ordinal_acceptedByUser);
				rowdata.mainImageRotation = reader.GetInt16(ordinal_mainImageRotation);
				if (reader.IsDBNull(ordinal_featureMatchingJobId))
					rowdata.featureMatchingJobId = null;
				else
					rowdata.featureMatchingJobId = reader.GetString(ordinal_featureMatchingJobId);
				result.Add(rowdata);
			}
			return result;
		}
		/// <summary>
		/// tableNameAlias prefixes every column in standardColumns, so renaming the alias means
		/// editing both; with [smis] the first column reads [smis].[id].
		/// </summary>
		protected override String tableName { get { return "[SurfaceModelImageSet]"; } }
		protected override String tableNameAlias { get { return "[smis]"; } }
		/// <summary>
		/// These are the same fifteen columns that ReadRows looks up by name, so a column added to
		/// the table needs an entry in both places.
		/// </summary>
		protected override String standardColumns { get { return " [smis].[id], [smis].[state], [smis].[mainImageFk], [smis].[surfaceModelVersionFk], [smis].[fiducialTypeFk], [smis].[overridenParameters], [smis].[processResult], [smis].[errorLog], [smis].[modSyncState], [smis].[serverChangeDate], [smis].[isDeleted], [smis].[processResultCode], [smis].[acceptedByUser], [smis].[mainImageRotation], [smis].[featureMatchingJobId] "; } }
		/// <summary>
		/// Returns true, matching the isDeleted column that insert and update write.
		/// </summary>
		protected override Boolean isSoftDelete { get { return true; } }
	}

}
