/*
 * Reads and writes the ImageCaptureStatus table, whose rows hold an imageCaptureFk guid and a
 * short integer state. insert and update first overwrite the row's serverChangeDate with the
 * clock's current instant, then send a parameterised command through DoQuery. ReadRows turns each
 * reader record into an ImageCaptureStatus_rowdata. The table has no isDeleted column and reports
 * isSoftDelete as false.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Extensions;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class ImageCaptureStatus_dataAccess : DataAccessBase<ImageCaptureStatus_rowdata>
    {
        private readonly IClock clock;
        /// <summary>
        /// Falls back to SystemClock.Instance when no clock is passed.
        /// </summary>
        public ImageCaptureStatus_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        /// <summary>
        /// Mutates the caller's row with the new stamp before the command runs, so the object keeps
        /// that stamp even if DoQuery fails.
        /// </summary>
        public void insert(ImageCaptureStatus_rowdata row)
        {
            // Use NodaTime, truncate to centiseconds to match SqlServer precision (3.33ms = 4dp)
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is absent from the insert, so the table decides its initial value.
            string sql = "insert [ImageCaptureStatus] (id, [imageCaptureFk], [state], [serverChangeDate]) values(@id, @imageCaptureFk, @state, @serverChangeDate)";
            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, this.nullForNothing(row.imageCaptureFk));
                // state is sent as Int16 and read back with GetInt16, so its values must fit a
                // 16-bit integer.
                cmd.AddParameterWithValue("@state", DbType.Int16, this.nullForNothing(row.state));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(cmd);
            }
        }

        public void update(ImageCaptureStatus_rowdata row)
        {
            // Use NodaTime, truncate to centiseconds to match SqlServer precision (3.33ms = 4dp)
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            string sql = "update [ImageCaptureStatus] set [imageCaptureFk] = @imageCaptureFk, [state] = @state, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate " +
                            " where id = @id";
            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, this.nullForNothing(row.imageCaptureFk));
                cmd.AddParameterWithValue("@state", DbType.Int16, this.nullForNothing(row.state));
                // Any modSyncState other than 2 is stored as 1; for example 0 becomes 1 and 2
                // stays 2.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Reads the same five columns listed in standardColumns; no column here goes through an
        /// IsDBNull check.
        /// </summary>
        protected override List<ImageCaptureStatus_rowdata> ReadRows(IDataReader reader)
        {
            List<ImageCaptureStatus_rowdata> list = new List<ImageCaptureStatus_rowdata>();
            int orident = reader.GetOrdinal("id");
            int oriimageCaptureFk = reader.GetOrdinal("imageCaptureFk");
            int oristate = reader.GetOrdinal("state");
            int oriModSyncState = reader.GetOrdinal("modSyncState");
            int oriserverChangeDate = reader.GetOrdinal("serverChangeDate");

            List<Tuple<string, int>> ordinalList = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                var cid = reader.GetGuid(orident);
                var modSyncState = reader.GetInt32(oriModSyncState);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(oriserverChangeDate));

                // The three constructor values are read first, then imageCaptureFk and state are
                // set on the new object.
                ImageCaptureStatus_rowdata row = new ImageCaptureStatus_rowdata(cid, modSyncState, serverChangeDate);

                row.imageCaptureFk = reader.GetGuid(oriimageCaptureFk);
                row.state = reader.GetInt16(oristate);

                list.Add(row);
            }
            return list;
        }

        protected override string tableName
        {
            get { return "[ImageCaptureStatus]"; }
        }

        protected override string tableNameAlias
        {
            get { return "[ics]"; }
        }

        protected override string standardColumns
        {
            get
            {
                // Qualified with [ics] to match tableNameAlias.
                return " [ics].[id], [ics].[imageCaptureFk], [ics].[state], [ics].[modSyncState], [ics].[serverChangeDate] ";
            }
        }

        protected override bool isSoftDelete
        {
            // false: this table's column list has no isDeleted column.
            get { return false; }
        }
    }
}
