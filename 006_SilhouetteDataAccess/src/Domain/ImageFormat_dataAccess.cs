/*
 * Reads and writes rows of the ImageFormat table. insert and update stamp serverChangeDate on the
 * caller's row from the injected clock, truncated to centiseconds, then bind each field and run
 * DoQuery. ReadRows maps reader records into ImageFormat_rowdata objects using the column names
 * that standardColumns lists under the [if] alias. The class adds no select methods of its own
 * beyond these overrides.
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
using NodaTime;
#pragma warning restore CS0108


namespace Silhouette.DataAccess.Domain
{
 #pragma warning disable CS0108 // hides inherited member; missing new keyword. In this case the derived class is a superset so hiding is desirable

 #pragma warning disable

    internal abstract class ImageFormat_dataAccess : DataAccessBase<ImageFormat_rowdata>
    {
        private readonly IClock clock;
        /// <summary>
        /// A null clock falls back to the system clock. A supplied IClock sets the time written
        /// into serverChangeDate.
        /// </summary>
        public ImageFormat_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(ImageFormat_rowdata row)
        {
            // The truncated stamp is stored on the row passed in, so the caller sees the value
            // that was written.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not in the column list, so this insert never sets it.
            const string sql = "insert [ImageFormat] (id, [format], [allowTracing], [hasLaserDetection], [showInBucket], [description], [isDeleted], [serverChangeDate]) values(@id, @format, @allowTracing, @hasLaserDetection, @showInBucket, @description, @isDeleted, @serverChangeDate)";
            using (var cmd = GetCommand(sql))
            {

                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@format", DbType.Int32, nullForNothing(row.format));
                cmd.AddParameterWithValue("@allowTracing", DbType.Boolean, nullForNothing(row.allowTracing));
                cmd.AddParameterWithValue("@hasLaserDetection", DbType.Boolean, nullForNothing(row.hasLaserDetection));
                cmd.AddParameterWithValue("@showInBucket", DbType.Boolean, nullForNothing(row.showInBucket));
                cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(cmd);
            }
        }

        public void update(ImageFormat_rowdata row)
        {
            // The stamp is refreshed on every update, even if nothing else changed.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            const string sql = "update [ImageFormat] set [format] = @format, [allowTracing] = @allowTracing, [hasLaserDetection] = @hasLaserDetection, [showInBucket] = @showInBucket, [description] = @description, [modSyncState] = @modSyncState, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate  where id = @id";
            using (var cmd = GetCommand(sql))
            {

                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@format", DbType.Int32, nullForNothing(row.format));
                cmd.AddParameterWithValue("@allowTracing", DbType.Boolean, nullForNothing(row.allowTracing));
                cmd.AddParameterWithValue("@hasLaserDetection", DbType.Boolean, nullForNothing(row.hasLaserDetection));
                cmd.AddParameterWithValue("@showInBucket", DbType.Boolean, nullForNothing(row.showInBucket));
                cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
                // A New row keeps New. Any other state is written as Changed, so an edit to an
                // already synced row marks it for sync again.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Column ordinals are looked up once, so every name here must appear in standardColumns.
        /// id, modSyncState and serverChangeDate are passed to the row constructor.
        /// </summary>
        protected override List<ImageFormat_rowdata> ReadRows(System.Data.IDataReader reader)
        {
            var resultList = new List<ImageFormat_rowdata>();

            int idColumn = reader.GetOrdinal("id");
            int formatColumn = reader.GetOrdinal("format");
            int allowTracingColumn = reader.GetOrdinal("allowTracing");
            int hasLaserDetectionColumn = reader.GetOrdinal("hasLaserDetection");
            int showInBucketColumn = reader.GetOrdinal("showInBucket");
            int descriptionColumn = reader.GetOrdinal("description");
            int modSyncStateColumn = reader.GetOrdinal("modSyncState");
            int isDeletedColumn = reader.GetOrdinal("isDeleted");
            int serverChangeDateColumn = reader.GetOrdinal("serverChangeDate");

            while (reader.Read())
            {
                var id = reader.GetGuid(idColumn);
                var modSyncState = reader.GetInt32(modSyncStateColumn);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumn));
                var row = new ImageFormat_rowdata(id, modSyncState, serverChangeDate);
                // None of these reads checks for DBNull, so format, the three flags, description
                // and isDeleted are expected to be non-null in every selected row.
                row.format = reader.GetInt32(formatColumn);
                row.allowTracing = reader.GetBoolean(allowTracingColumn);
                row.hasLaserDetection = reader.GetBoolean(hasLaserDetectionColumn);
                row.showInBucket = reader.GetBoolean(showInBucketColumn);
                row.description = reader.GetString(descriptionColumn);
                row.isDeleted = reader.GetBoolean(isDeletedColumn);
                resultList.Add(row);
            }
            return resultList;
        }

        protected override string tableName => "[ImageFormat]";
        protected override string tableNameAlias => "[if]";
        /// <summary>
        /// The leading and trailing spaces allow direct concatenation between SELECT and FROM.
        /// Every column is qualified with [if], so queries using it must alias the table as [if].
        /// </summary>
        protected override string standardColumns => " [if].[id], [if].[format], [if].[allowTracing], [if].[hasLaserDetection], [if].[showInBucket], [if].[description], [if].[modSyncState], [if].[isDeleted], [if].[serverChangeDate] ";

        /// <summary>
        /// Marks the table as using the isDeleted flag rather than physical row removal.
        /// </summary>
        protected override bool isSoftDelete => true;
    }
 #pragma warning restore
}
#pragma warning restore CS0108
