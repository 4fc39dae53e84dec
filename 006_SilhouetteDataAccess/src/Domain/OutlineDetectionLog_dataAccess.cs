/*
 * Reads and writes rows of the soft-deletable [OutlineDetectionLog] table. Insert and update stamp
 * serverChangeDate from the injected clock, write every column with explicitly typed parameters,
 * and run the statement through the base class's GetCommand and DoQuery. ReadRows maps query
 * results back to OutlineDetectionLog_rowdata, reading the two binary columns through getBytes.
 * The table name, alias and column list feed the base class's generated selects.
 */
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain {
    #region DataAccess class (abstract)

    /// <summary>This type was auto-generated and is for internal use by the framework only, it should not be used by any other code. Instead, use the OutlineDetectionLogDataAccess class.</summary>
    internal abstract class OutlineDetectionLog_dataAccess : DataAccessBase<OutlineDetectionLog_rowdata> {

        /// <summary>
        /// Time source for the serverChangeDate stamp written by insert and update; falls back to
        /// the system clock when none is supplied.
        /// </summary>
        private readonly IClock clock;
        public OutlineDetectionLog_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }
        public void insert(OutlineDetectionLog_rowdata row) {
            // The stamp is set on the row before the insert runs, so the caller's row carries the
            // same serverChangeDate that is written, and keeps it even if the query fails.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var sql = "insert [OutlineDetectionLog] (id, [imageCaptureFk], [regionOfInterest], [outputStatus], [outline], [settings], [isDeleted], [serverChangeDate], [boundaryDetectionMethod]) values(@id, @imageCaptureFk, @regionOfInterest, @outputStatus, @outline, @settings, @isDeleted, @serverChangeDate, @boundaryDetectionMethod)";
            using (var cmd = GetCommand(sql)) {
                // Specify parameter types explicitly to ensure correct SQL being generated for null values (for example DBNull is passed for a null string but null is passed for a null integer)
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
                // regionOfInterest and outline are binary columns, so they are sent as
                // DbType.Binary.
                cmd.AddParameterWithValue("@regionOfInterest", DbType.Binary, nullForNothing(row.regionOfInterest));
                cmd.AddParameterWithValue("@outputStatus", DbType.Int32, nullForNothing(row.outputStatus));
                cmd.AddParameterWithValue("@outline", DbType.Binary, nullForNothing(row.outline));
                cmd.AddParameterWithValue("@settings", DbType.String, nullForNothing(row.settings));
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                // boundaryDetectionMethod is a 16-bit column, which ReadRows reads back with
                // GetInt16.
                cmd.AddParameterWithValue("@boundaryDetectionMethod", DbType.Int16, nullForNothing(row.boundaryDetectionMethod));
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Rewrites every column of the row matched by id with a fresh serverChangeDate.
        /// </summary>
        public void update(OutlineDetectionLog_rowdata row) {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var sql = "update [OutlineDetectionLog] set [imageCaptureFk] = @imageCaptureFk, [regionOfInterest] = @regionOfInterest, [outputStatus] = @outputStatus, [outline] = @outline, [settings] = @settings, [modSyncState] = @modSyncState, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [boundaryDetectionMethod] = @boundaryDetectionMethod  where id = @id";
            using (var cmd = GetCommand(sql)) {
                // Specify parameter types explicitly to ensure correct SQL being generated for null values (for example DBNull is passed for a null string but null is passed for a null integer)
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
                cmd.AddParameterWithValue("@regionOfInterest", DbType.Binary, nullForNothing(row.regionOfInterest));
                cmd.AddParameterWithValue("@outputStatus", DbType.Int32, nullForNothing(row.outputStatus));
                cmd.AddParameterWithValue("@outline", DbType.Binary, nullForNothing(row.outline));
                cmd.AddParameterWithValue("@settings", DbType.String, nullForNothing(row.settings));
                // Only 2 is passed through; any other modSyncState, such as 0 or 3, is written as
                // 1.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == 2 ? 2 : 1));
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@boundaryDetectionMethod", DbType.Int16, nullForNothing(row.boundaryDetectionMethod));
                DoQuery(cmd);
            }
        }
        /// <summary>
        /// Column ordinals are looked up once before the loop. Only regionOfInterest is checked for
        /// NULL, so outline, settings and the other columns must hold values or their reads fail.
        /// </summary>
        protected override List<OutlineDetectionLog_rowdata> ReadRows(IDataReader reader) {
            var rows = new List<OutlineDetectionLog_rowdata>();
            var id = reader.GetOrdinal("id");
            var imageCaptureFk = reader.GetOrdinal("imageCaptureFk");
            var regionOfInterest = reader.GetOrdinal("regionOfInterest");
            var outputStatus = reader.GetOrdinal("outputStatus");
            var outline = reader.GetOrdinal("outline");
            var settings = reader.GetOrdinal("settings");
            var modSyncState = reader.GetOrdinal("modSyncState");
            var isDeleted = reader.GetOrdinal("isDeleted");
            var serverChangeDate = reader.GetOrdinal("serverChangeDate");
            var boundaryDetectionMethod = reader.GetOrdinal("boundaryDetectionMethod");

            while(reader.Read()) {
                var idValue = reader.GetGuid(id);
                var modSyncStateValue = reader.GetInt32(modSyncState);
                var serverChangeDateValue = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate));
                var result = new OutlineDetectionLog_rowdata(idValue, modSyncStateValue, serverChangeDateValue) {
                    imageCaptureFk = reader.GetGuid(imageCaptureFk),
                    regionOfInterest = reader.IsDBNull(regionOfInterest) ? null : getBytes(reader, regionOfInterest),
                    outputStatus = reader.GetInt32(outputStatus),
                    outline = getBytes(reader, outline),
                    settings = reader.GetString(settings),
                    isDeleted = reader.GetBoolean(isDeleted),
                    boundaryDetectionMethod = reader.GetInt16(boundaryDetectionMethod),
                };

                rows.Add(result);
            }
            return rows;
        }
        protected override string tableName { get { return "[OutlineDetectionLog]"; } }
        protected override string tableNameAlias { get { return "[odl]"; } }
        /// <summary>
        /// The column list must include every name ReadRows looks up, and the [odl] alias must
        /// match tableNameAlias.
        /// </summary>
        protected override string standardColumns { get { return " [odl].[id], [odl].[imageCaptureFk], [odl].[regionOfInterest], [odl].[outputStatus], [odl].[outline], [odl].[settings], [odl].[modSyncState], [odl].[isDeleted], [odl].[serverChangeDate], [odl].[boundaryDetectionMethod] "; } }
        /// <summary>
        /// Marks the table as soft-deleted through the isDeleted column that insert and update
        /// write.
        /// </summary>
        protected override bool isSoftDelete { get { return true; } }
    }
    #endregion
}
