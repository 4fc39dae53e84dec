/*
 * Reads and writes rows of the ImageCapture table. Each select builds SQL text from tableName,
 * tableNameAlias and standardColumns, binds its parameters on a command from GetCommand, and
 * returns the list from doSelectQuery. ReadRows is the override that turns a data reader into
 * ImageCapture_rowdata objects, so its column names must match standardColumns. insert and update
 * first stamp serverChangeDate on the caller's row from the injected clock, then bind every field
 * and run DoQuery. Most selects filter on isDeleted = 0 for every table they touch, matching
 * isSoftDelete.
 */
#pragma warning disable CS0108
using Dapper;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using NodaTime;
#pragma warning restore CS0108


namespace Silhouette.DataAccess.Domain
{
 #pragma warning disable CS0108 // hides inherited member; missing new keyword. In this case the derived class is a superset so hiding is desirable

 #pragma warning disable

    internal abstract class ImageCapture_dataAccess : DataAccessBase<ImageCapture_rowdata>
    {
        /// <summary>
        /// Source of the serverChangeDate stamp; the constructor sets it once and never replaces
        /// it.
        /// </summary>
        private readonly IClock clock;
        public System.Collections.Generic.List<ImageCapture_rowdata> SelectBySeries(System.Guid seriesFk)
        {
            // Placeholder {2} is the alias and appears four times, so the join columns and the
            // isDeleted filter all qualify ImageCapture. The join path runs from the image through
            // its woundattribute to the series, and a row is returned only if the image, the
            // attribute and the series are all not deleted.
            var extraClause = string.Format("SELECT {0} FROM {1} {2} inner join woundattribute wa on wa.id = {2}.woundAttributeFk inner join series s on s.id = wa.seriesFk where s.id = @seriesFk and s.isDeleted = 0 and wa.isDeleted = 0 and {2}.isDeleted = 0", standardColumns, tableName, tableNameAlias);
            using (var cmd = GetCommand(extraClause))
            {
                cmd.AddParameterWithValue("@seriesFk", DbType.Guid, seriesFk);
                return doSelectQuery(cmd);
            }
        }

        public List<ImageCapture_rowdata> SelectByWoundAttribute(Guid woundAttributeFk)
        {
            // The where text uses unqualified column names, and the ORDER BY names the alias ic
            // directly, which matches tableNameAlias. Rows come back oldest date first.
            var sql = GetStandardSelect(false, "woundAttributeFk = @woundAttributeFk and isDeleted = 0") + " ORDER BY ic.Date";
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@woundAttributeFk", DbType.Guid, woundAttributeFk);
                return doSelectQuery(cmd);
            }
        }

        public List<ImageCapture_rowdata> SelectByAssessmentAndAttributeType(Guid assessmentId, Guid attributeTypeId)
        {
            // The assessmentId argument is compared with the wound attribute's seriesFk, and the
            // chain continues to the wound, so a soft-deleted wound, series or attribute hides the
            // image even when the image itself is live.
            var sql = $@"
        SELECT  {standardColumns}
        FROM    dbo.{tableName} {tableNameAlias}
        INNER JOIN dbo.WoundAttribute wa ON {tableNameAlias}.woundAttributeFk = wa.id
        INNER JOIN dbo.Series s ON wa.seriesFk = s.id
        INNER JOIN dbo.Wound w ON s.woundFk = w.id
        WHERE   {tableNameAlias}.isDeleted = 0
                AND wa.isDeleted = 0
                AND s.isDeleted = 0
                AND w.isDeleted = 0
                AND wa.seriesFk = @assessmentId
                AND wa.attributeTypeFk = @attributeTypeId";

            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);
                cmd.AddParameterWithValue("@attributeTypeId", DbType.Guid, attributeTypeId);
                return doSelectQuery(cmd);
            }
        }

        public List<ImageCapture_rowdata> SelectByIdList(IReadOnlyCollection<Guid> ids)
        {
            // Returning early avoids building an "in ()" clause, which is not valid SQL. An empty
            // or null collection gives an empty list without a database call.
            if (ids == null || !ids.Any())
            {
                return new List<ImageCapture_rowdata>();
            }

            // The ids are written into the SQL as literals rather than bound as parameters. Each
            // Guid is rendered in its default text form inside single quotes, for example two ids
            // become 'a…','b…'. Duplicate ids add repeated literals, which IN treats as one match.
            var idsPart = string.Join(",", ids.Select(id => $"'{id}'").ToArray());
            // This uses the literal table name and the alias ic instead of tableName and
            // tableNameAlias, so renaming those overrides does not change this query.
            var sql = "select " + standardColumns +
                      " from ImageCapture ic where isDeleted = 0 and ic.id in (" + idsPart + ") order by [ic].[date]";

            using (var cmd = GetCommand(sql))
            {
                return doSelectQuery(cmd);
            }
        }

        public List<ImageCapture_rowdata> SelectUnassignedImagesByPatientId(Guid patientId, bool isConnect)
        {
            // Unassigned means no wound attribute and showInBucket = 1, which is the opposite
            // bucket flag from SelectOrphanedImages.
            var sql = $@"
      SELECT {standardColumns} FROM {tableName} {tableNameAlias}
      WHERE {tableNameAlias}.[isDeleted] = 0
        AND {tableNameAlias}.[patientFk] = @patientId
        AND {tableNameAlias}.[woundAttributeFk] IS NULL
        AND {tableNameAlias}.[showInBucket] = 1";

            // When isConnect is false, images that have a device are excluded. When it is true,
            // images with and without a device are both returned.
            if (!isConnect)
            {
                sql += $@" AND {tableNameAlias}.[deviceFk] IS NULL ";
            }

            // This must be appended after the optional device filter, because any condition added
            // after ORDER BY would produce invalid SQL.
            sql += " ORDER BY date desc ";

            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);

                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Select all image captures not shown in the bucket with a date earlier than or equal to the given one, and
        /// not assigned to anything
        /// </summary>
        public List<ImageCapture_rowdata> SelectOrphanedImages(DateTime olderThanOrEqualToDateTimeUtc)
        {
            // The date bound is inclusive (<=), so an image dated exactly at the cutoff counts.
            // Results are newest first.
            var sql = $@"
      SELECT {standardColumns} FROM {tableName} {tableNameAlias}
      WHERE {tableNameAlias}.[isDeleted] = 0
        AND {tableNameAlias}.[woundAttributeFk] IS NULL
        AND {tableNameAlias}.[showInBucket] = 0      
        AND {tableNameAlias}.[date] <= @olderThanDateTime
      ORDER BY {tableNameAlias}.[date] DESC";

            using (var cmd = GetCommand(sql))
            {
                // The value is bound as DbType.DateTime without any conversion, so the caller must
                // already pass UTC, as the parameter name requires.
                cmd.AddParameterWithValue("@olderThanDateTime", DbType.DateTime, olderThanOrEqualToDateTimeUtc);

                return doSelectQuery(cmd);
            }
        }

        public List<ImageCapture_rowdata> SelectMissingWidthOrHeight(int batchSize)
        {
            // Zero or a negative value would make TOP invalid or meaningless, so it is rejected
            // before any SQL is built.
            if (batchSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(batchSize), "Must be greater than 0");
            }

            // batchSize is formatted straight into TOP. For example, 50 returns at most 50 rows
            // whose width or height is null, newest date first. This query has no isDeleted
            // filter, so soft-deleted rows are included.
            var sql = string.Format(@"SELECT TOP {0} {1} FROM {2} {3}
           WHERE ({4}.[width] IS NULL OR {5}.[height] IS NULL)
           ORDER BY {6}.[date] DESC", batchSize, standardColumns, tableName, tableNameAlias, tableNameAlias, tableNameAlias, tableNameAlias);

            using (var cmd = GetCommand(sql))
            {
                return doSelectQuery(cmd);
            }
        }

        public ImageCapture_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            // A null clock falls back to the system clock. A supplied IClock replaces it and fixes
            // the time written into serverChangeDate.
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(ImageCapture_rowdata row)
        {
            // The stamp is written onto the caller's row object, so after the call the row holds
            // the same truncated value that was stored.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not in the column list, so this insert never sets it.
            const string sql = "insert [ImageCapture] (id, [date], [serverChangeDate], [isDeleted], [capturedByStaffUserFk], [patientFk], [imageFormatFk], [isTraceable], [woundAttributeFk], [showInBucket], [width], [height], [deviceFk], [sourceImageCaptureFk]) values(@id, @date, @serverChangeDate, @isDeleted, @capturedByStaffUserFk, @patientFk, @imageFormatFk, @isTraceable, @woundAttributeFk, @showInBucket, @width, @height, @deviceFk, @sourceImageCaptureFk)";
            using (var cmd = GetCommand(sql))
            {

                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@date", DbType.DateTime, nullForNothing(row.date));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@capturedByStaffUserFk", DbType.Guid, nullForNothing(row.capturedByStaffUserFk));
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                cmd.AddParameterWithValue("@imageFormatFk", DbType.Guid, nullForNothing(row.imageFormatFk));
                cmd.AddParameterWithValue("@isTraceable", DbType.Boolean, nullForNothing(row.isTraceable));
                cmd.AddParameterWithValue("@woundAttributeFk", DbType.Guid, nullForNothing(row.woundAttributeFk));
                cmd.AddParameterWithValue("@showInBucket", DbType.Boolean, nullForNothing(row.showInBucket));
                cmd.AddParameterWithValue("@width", DbType.Int32, nullForNothing(row.width));
                cmd.AddParameterWithValue("@height", DbType.Int32, nullForNothing(row.height));
                cmd.AddParameterWithValue("@deviceFk", DbType.Guid, nullForNothing(row.deviceFk));
                cmd.AddParameterWithValue("@sourceImageCaptureFk", DbType.Guid, nullForNothing(row.sourceImageCaptureFk));
                DoQuery(cmd);
            }
        }

        public void update(ImageCapture_rowdata row)
        {
            // The stamp is refreshed on every update, even if no other field changed.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            const string sql = "update [ImageCapture] set [date] = @date, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [capturedByStaffUserFk] = @capturedByStaffUserFk, [patientFk] = @patientFk, [imageFormatFk] = @imageFormatFk, [isTraceable] = @isTraceable, [woundAttributeFk] = @woundAttributeFk, [showInBucket] = @showInBucket, [width] = @width, [height] = @height, [deviceFk] = @deviceFk, [sourceImageCaptureFk] = @sourceImageCaptureFk  where id = @id";
            using (var cmd = GetCommand(sql))
            {

                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@date", DbType.DateTime, nullForNothing(row.date));
                // A row that is still New stays New. Any other value, for example Changed or a
                // synced state, is written as Changed.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@capturedByStaffUserFk", DbType.Guid, nullForNothing(row.capturedByStaffUserFk));
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                cmd.AddParameterWithValue("@imageFormatFk", DbType.Guid, nullForNothing(row.imageFormatFk));
                cmd.AddParameterWithValue("@isTraceable", DbType.Boolean, nullForNothing(row.isTraceable));
                cmd.AddParameterWithValue("@woundAttributeFk", DbType.Guid, nullForNothing(row.woundAttributeFk));
                cmd.AddParameterWithValue("@showInBucket", DbType.Boolean, nullForNothing(row.showInBucket));
                cmd.AddParameterWithValue("@width", DbType.Int32, nullForNothing(row.width));
                cmd.AddParameterWithValue("@height", DbType.Int32, nullForNothing(row.height));
                cmd.AddParameterWithValue("@deviceFk", DbType.Guid, nullForNothing(row.deviceFk));
                cmd.AddParameterWithValue("@sourceImageCaptureFk", DbType.Guid, nullForNothing(row.sourceImageCaptureFk));
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Ordinals are looked up once before the loop, and GetOrdinal fails if standardColumns or
        /// the query omits any of these names. id, modSyncState and serverChangeDate go through the
        /// row constructor, and the remaining fields are set afterwards.
        /// </summary>
        protected override List<ImageCapture_rowdata> ReadRows(System.Data.IDataReader reader)
        {
            var resultList = new List<ImageCapture_rowdata>();

            int idColumn = reader.GetOrdinal("id");
            int dateColumn = reader.GetOrdinal("date");
            int modSyncStateColumn = reader.GetOrdinal("modSyncState");
            int serverChangeDateColumn = reader.GetOrdinal("serverChangeDate");
            int isDeletedColumn = reader.GetOrdinal("isDeleted");
            int capturedByStaffUserFkColumn = reader.GetOrdinal("capturedByStaffUserFk");
            int patientFkColumn = reader.GetOrdinal("patientFk");
            int imageFormatFkColumn = reader.GetOrdinal("imageFormatFk");
            int isTraceableColumn = reader.GetOrdinal("isTraceable");
            int woundAttributeFkColumn = reader.GetOrdinal("woundAttributeFk");
            int showInBucketColumn = reader.GetOrdinal("showInBucket");
            int widthColumn = reader.GetOrdinal("width");
            int heightColumn = reader.GetOrdinal("height");
            int deviceFkColumn = reader.GetOrdinal("deviceFk");
            int sourceImageCaptureFkColumn = reader.GetOrdinal("sourceImageCaptureFk");

            while (reader.Read())
            {
                var id = reader.GetGuid(idColumn);
                var modSyncState = reader.GetInt32(modSyncStateColumn);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumn));
                var row = new ImageCapture_rowdata(id, modSyncState, serverChangeDate);
                // date, isDeleted, capturedByStaffUserFk, patientFk, imageFormatFk and isTraceable
                // are read without a DBNull check, so they are expected to be non-null in every
                // selected row.
                row.date = reader.GetDateTimeUtc(dateColumn);
                row.isDeleted = reader.GetBoolean(isDeletedColumn);
                row.capturedByStaffUserFk = reader.GetGuid(capturedByStaffUserFkColumn);
                row.patientFk = reader.GetGuid(patientFkColumn);
                row.imageFormatFk = reader.GetGuid(imageFormatFkColumn);
                row.isTraceable = reader.GetBoolean(isTraceableColumn);
                // Each nullable column below maps DBNull to null explicitly, because the typed
                // getters cannot return a null value.
                if (reader.IsDBNull(woundAttributeFkColumn))
                {
                    row.woundAttributeFk = null;
                }
                else
                {
                    row.woundAttributeFk = reader.GetGuid(woundAttributeFkColumn);
                }
                if (reader.IsDBNull(showInBucketColumn))
                {
                    row.showInBucket = null;
                }
                else
                {
                    row.showInBucket = reader.GetBoolean(showInBucketColumn);
                }
                if (reader.IsDBNull(widthColumn))
                {
                    row.width = null;
                }
                else
                {
                    row.width = reader.GetInt32(widthColumn);
                }
                if (reader.IsDBNull(heightColumn))
                {
                    row.height = null;
                }
                else
                {
                    row.height = reader.GetInt32(heightColumn);
                }
                if (reader.IsDBNull(deviceFkColumn))
                {
                    row.deviceFk = null;
                }
                else
                {
                    row.deviceFk = reader.GetGuid(deviceFkColumn);
                }
                if (reader.IsDBNull(sourceImageCaptureFkColumn))
                {
                    row.sourceImageCaptureFk = null;
                }
                else
                {
                    row.sourceImageCaptureFk = reader.GetGuid(sourceImageCaptureFkColumn);
                }
                resultList.Add(row);
            }
            return resultList;
        }

        protected override string tableName => "[ImageCapture]";
        protected override string tableNameAlias => "[ic]";
        /// <summary>
        /// The leading and trailing spaces let this string be concatenated directly between SELECT
        /// and FROM. Every column is prefixed with [ic], so queries using it must alias the table
        /// as [ic].
        /// </summary>
        protected override string standardColumns => " [ic].[id], [ic].[date], [ic].[modSyncState], [ic].[serverChangeDate], [ic].[isDeleted], [ic].[capturedByStaffUserFk], [ic].[patientFk], [ic].[imageFormatFk], [ic].[isTraceable], [ic].[woundAttributeFk], [ic].[showInBucket], [ic].[width], [ic].[height], [ic].[deviceFk], [ic].[sourceImageCaptureFk] ";

        /// <summary>
        /// Marks the table as using the isDeleted flag rather than physical row removal.
        /// </summary>
        protected override bool isSoftDelete => true;
    }
 #pragma warning restore
}
#pragma warning restore CS0108
