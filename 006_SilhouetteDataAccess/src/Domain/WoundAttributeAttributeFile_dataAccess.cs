/*
 * Reads and writes rows of the WoundAttributeAttributeFile table, which links a wound attribute to
 * an attribute file by their keys. insert and update stamp serverChangeDate from the injected
 * clock onto the caller's row before writing, and ReadRows maps reader rows back to
 * WoundAttributeAttributeFile_rowdata. Deletion is by the isDeleted flag, and no order-by override
 * appears, so result order comes from DataAccessBase.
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
    internal abstract class WoundAttributeAttributeFile_dataAccess : DataAccessBase<WoundAttributeAttributeFile_rowdata>
    {
        private readonly IClock clock;

        /// <summary>
        /// With no clock given, SystemClock.Instance is used; injecting a fixed IClock makes the
        /// stamped serverChangeDate predictable.
        /// </summary>
        public WoundAttributeAttributeFile_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(WoundAttributeAttributeFile_rowdata row)
        {
            // Written onto the passed row first, so the caller sees the value that is stored.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not in the insert columns; only update writes it.
            string sql = @"insert [WoundAttributeAttributeFile] (id, [woundAttributeFk], [attributeFileFk], [isDeleted], [serverChangeDate]) values(@id, @woundAttributeFk, @attributeFileFk, @isDeleted, @serverChangeDate)";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@id", DbType.Guid, row.id);
                comm.AddParameterWithValue("@woundAttributeFk", DbType.Guid, nullForNothing(row.woundAttributeFk));
                comm.AddParameterWithValue("@attributeFileFk", DbType.Guid, nullForNothing(row.attributeFileFk));
                comm.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                comm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(comm);
            }
        }
        public void update(WoundAttributeAttributeFile_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Both keys and the flag are overwritten by id, so the row must carry current values
            // for all of them.
            string sql = @"update [WoundAttributeAttributeFile] set [woundAttributeFk] = @woundAttributeFk, [attributeFileFk] = @attributeFileFk, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@id", DbType.Guid, row.id);
                comm.AddParameterWithValue("@woundAttributeFk", DbType.Guid, nullForNothing(row.woundAttributeFk));
                comm.AddParameterWithValue("@attributeFileFk", DbType.Guid, nullForNothing(row.attributeFileFk));
                comm.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                // A row carrying 2 keeps 2; any other value, such as 0, is written as 1.
                comm.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                comm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(comm);
            }
        }

        protected override List<WoundAttributeAttributeFile_rowdata> ReadRows(IDataReader reader)
        {
            var ret = new List<WoundAttributeAttributeFile_rowdata>();
            var idOrdinal = reader.GetOrdinal("id");
            // Ordinals are resolved once before the loop; GetOrdinal throws when a name is
            // missing, so any select passed here must include all six columns.
            var woundAttributeFkOrdinal = reader.GetOrdinal("woundAttributeFk");
            var attributeFileFkOrdinal = reader.GetOrdinal("attributeFileFk");
            var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");

            List<Tuple<string, int>> columnsNotRead = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                Guid id = reader.GetGuid(idOrdinal);
                var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));
                var isDeleted = reader.GetBoolean(isDeletedOrdinal);

                WoundAttributeAttributeFile_rowdata row = new WoundAttributeAttributeFile_rowdata(id, modSyncState, serverChangeDate);
                // Both keys are read without a DBNull check, so each row is expected to have both
                // ends of the link filled.
                row.woundAttributeFk = reader.GetGuid(woundAttributeFkOrdinal);
                row.attributeFileFk = reader.GetGuid(attributeFileFkOrdinal);
                row.isDeleted = reader.GetBoolean(isDeletedOrdinal);

                ret.Add(row);
            }

            return ret;
        }
        
        protected override string tableName => "[WoundAttributeAttributeFile]";
        protected override string tableNameAlias => "[waaf]";
        /// <summary>
        /// Every column carries the [waaf] prefix, which must agree with tableNameAlias.
        /// </summary>
        protected override string standardColumns => " [waaf].[id], [waaf].[woundAttributeFk], [waaf].[attributeFileFk], [waaf].[isDeleted], [waaf].[modSyncState], [waaf].[serverChangeDate] ";
        protected override bool isSoftDelete => true;
    }
}
