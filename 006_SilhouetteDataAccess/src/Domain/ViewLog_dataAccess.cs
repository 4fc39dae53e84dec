/*
 * Reads and writes rows of the ViewLog table, which records a staff user, a viewed date, an
 * activity type and a client id. insert and update stamp serverChangeDate from the injected clock
 * onto the caller's row before writing, and ReadRows maps reader rows back to ViewLog_rowdata.
 * Selects are ordered by the override below, and the table is reported as not soft-deleting, so it
 * has no isDeleted column here.
 */
using System.Data;
using System.Collections.Generic;
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Dapper;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class ViewLog_dataAccess : DataAccessBase<ViewLog_rowdata>
    {
        private readonly IClock clock;

        /// <summary>
        /// Sorts newest viewedDate first; the padding spaces keep it apart from the SQL it is
        /// appended to.
        /// </summary>
        protected override string GetGeneralOrderByString()
        {
            return " order by viewedDate desc ";
        }

        /// <summary>
        /// With no clock given, SystemClock.Instance is used; a fixed IClock makes the stamped
        /// serverChangeDate predictable.
        /// </summary>
        public ViewLog_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(ViewLog_rowdata row)
        {
            // Set on the caller's row before the SQL is built, so the row and the stored record
            // carry the same stamp.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            string sql = @"insert [ViewLog] (id, [staffUserFk], [viewedDate], [serverChangeDate], [activityType], [clientId]) values(@id, @staffUserFk, @viewedDate, @serverChangeDate, @activityType, @clientId)";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@id", DbType.Guid, row.id);
                comm.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                // viewedDate goes through nullForNothing like the other optional fields, while
                // serverChangeDate is bound directly because it was just set.
                comm.AddParameterWithValue("@viewedDate", DbType.DateTime, nullForNothing(row.viewedDate));
                comm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                comm.AddParameterWithValue("@activityType", DbType.Int32, nullForNothing(row.activityType));
                comm.AddParameterWithValue("@clientId", DbType.String, nullForNothing(row.clientId));
                DoQuery(comm);
            }
        }
        public void update(ViewLog_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // All columns are replaced by id, so the row must hold current values for every field.
            string sql = @"update [ViewLog] set [staffUserFk] = @staffUserFk, [viewedDate] = @viewedDate, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [activityType] = @activityType, [clientId] = @clientId  where id = @id";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@id", DbType.Guid, row.id);
                comm.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                comm.AddParameterWithValue("@viewedDate", DbType.DateTime, nullForNothing(row.viewedDate));
                // 2 is kept as 2; every other value, for example 0 or 5, is written as 1.
                comm.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                comm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                comm.AddParameterWithValue("@activityType", DbType.Int32, nullForNothing(row.activityType));
                comm.AddParameterWithValue("@clientId", DbType.String, nullForNothing(row.clientId));
                DoQuery(comm);
            }
        }

        protected override List<ViewLog_rowdata> ReadRows(IDataReader reader)
        {
            var ret = new List<ViewLog_rowdata>();
            // Ordinals are resolved once before the loop; GetOrdinal throws when a column is
            // missing, so the select must include every column in standardColumns.
            var idOrdinal = reader.GetOrdinal("id");
            var staffUserFkOrdinal = reader.GetOrdinal("staffUserFk");
            var viewedDateOrdinal = reader.GetOrdinal("viewedDate");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
            var activityTypeOrdinal = reader.GetOrdinal("activityType");
            var clientIdOrdinal = reader.GetOrdinal("clientId");

            List<Tuple<string, int>> columnsNotRead = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                Guid id = reader.GetGuid(idOrdinal);
                var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

                ViewLog_rowdata row = new ViewLog_rowdata(id, modSyncState, serverChangeDate);
                // staffUserFk
                if (reader.IsDBNull(staffUserFkOrdinal))
                    row.staffUserFk = null;
                else
                    row.staffUserFk = reader.GetGuid(staffUserFkOrdinal);
                // viewedDate and activityType are read without a DBNull check, so these columns
                // are expected to be filled on every row; staffUserFk and clientId may be null.
                row.viewedDate = reader.GetDateTimeUtc(viewedDateOrdinal);
                row.activityType = reader.GetInt32(activityTypeOrdinal);
                // clientId
                if (reader.IsDBNull(clientIdOrdinal))
                    row.clientId = null;
                else
                    row.clientId = reader.GetString(clientIdOrdinal);

                ret.Add(row);
            }

            return ret;
        }
        
        protected override string tableName => "[ViewLog]";
        protected override string tableNameAlias => "[vl]";
        protected override string standardColumns => " [vl].[id], [vl].[staffUserFk], [vl].[viewedDate], [vl].[modSyncState], [vl].[serverChangeDate], [vl].[activityType], [vl].[clientId] ";
        /// <summary>
        /// Matches the table's column list, which has no isDeleted column for a soft delete to set.
        /// </summary>
        protected override bool isSoftDelete => false;
    }
}
