/*
 * Reads and writes rows of the ViewLogPatient table, each tying a patient to a view log entry and
 * optionally a device. insert and update stamp serverChangeDate from the injected clock onto the
 * caller's row before sending it, and ReadRows turns reader rows back into ViewLogPatient_rowdata
 * objects. No order-by override appears here, so result order comes from DataAccessBase.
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
    internal abstract class ViewLogPatient_dataAccess : DataAccessBase<ViewLogPatient_rowdata>
    {
        private readonly IClock clock;

        /// <summary>
        /// With no clock given, SystemClock.Instance is used; a fixed IClock makes the stamped
        /// serverChangeDate predictable.
        /// </summary>
        public ViewLogPatient_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(ViewLogPatient_rowdata row)
        {
            // Written back onto the passed row, so the caller sees the same value that is stored.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not in the insert columns; only update writes it.
            string sql = @"insert [ViewLogPatient] (id, [patientFk], [viewLogFk], [isDeleted], [serverChangeDate], [deviceFk]) values(@id, @patientFk, @viewLogFk, @isDeleted, @serverChangeDate, @deviceFk)";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@id", DbType.Guid, row.id);
                comm.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                comm.AddParameterWithValue("@viewLogFk", DbType.Guid, nullForNothing(row.viewLogFk));
                comm.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                comm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                comm.AddParameterWithValue("@deviceFk", DbType.Guid, nullForNothing(row.deviceFk));
                DoQuery(comm);
            }
        }
        public void update(ViewLogPatient_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // All columns are overwritten by id, so the row must hold current values for every
            // field.
            string sql = @"update [ViewLogPatient] set [patientFk] = @patientFk, [viewLogFk] = @viewLogFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [deviceFk] = @deviceFk  where id = @id";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@id", DbType.Guid, row.id);
                comm.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                comm.AddParameterWithValue("@viewLogFk", DbType.Guid, nullForNothing(row.viewLogFk));
                comm.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                comm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                // A row carrying 2 keeps 2; any other value, such as 0, is stored as 1.
                comm.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                comm.AddParameterWithValue("@deviceFk", DbType.Guid, nullForNothing(row.deviceFk));
                DoQuery(comm);
            }
        }

        protected override List<ViewLogPatient_rowdata> ReadRows(IDataReader reader)
        {
            var ret = new List<ViewLogPatient_rowdata>();
            // Ordinals are resolved once before the loop; GetOrdinal throws when a column is
            // missing, so any select passed here must include all columns listed in
            // standardColumns.
            var idOrdinal = reader.GetOrdinal("id");
            var patientFkOrdinal = reader.GetOrdinal("patientFk");
            var viewLogFkOrdinal = reader.GetOrdinal("viewLogFk");
            var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var deviceFkOrdinal = reader.GetOrdinal("deviceFk");

            List<Tuple<string, int>> columnsNotRead = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                Guid id = reader.GetGuid(idOrdinal);
                var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));
                var isDeleted = reader.GetBoolean(isDeletedOrdinal);

                ViewLogPatient_rowdata row = new ViewLogPatient_rowdata(id, modSyncState, serverChangeDate);
                // patientFk and viewLogFk are read without a DBNull check, so a row with either
                // one null is not expected; deviceFk below is the only column that may be null.
                row.patientFk = reader.GetGuid(patientFkOrdinal);
                row.viewLogFk = reader.GetGuid(viewLogFkOrdinal);
                row.isDeleted = reader.GetBoolean(isDeletedOrdinal);
                // deviceFk
                if (reader.IsDBNull(deviceFkOrdinal))
                    row.deviceFk = null;
                else
                    row.deviceFk = reader.GetGuid(deviceFkOrdinal);

                ret.Add(row);
            }

            return ret;
        }
        
        protected override string tableName => "[ViewLogPatient]";
        protected override string tableNameAlias => "[vlp]";
        /// <summary>
        /// Every column carries the [vlp] prefix, which must agree with tableNameAlias.
        /// </summary>
        protected override string standardColumns => " [vlp].[id], [vlp].[patientFk], [vlp].[viewLogFk], [vlp].[isDeleted], [vlp].[serverChangeDate], [vlp].[modSyncState], [vlp].[deviceFk] ";
        protected override bool isSoftDelete => true;
    }
}
