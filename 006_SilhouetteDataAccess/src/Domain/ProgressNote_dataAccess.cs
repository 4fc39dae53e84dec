using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// This is an abstract class that should be sub-classed to create methods for performing
	/// queries against the ProgressNote table.<br />
	/// Do not edit ProgressNote_dataAccess.cs as it will be overwritten.<br />
	/// Edit the partial class ProgressNote_dataAccess instead,
	/// add new methods in the file DataAccess/ProgressNote_dataAccess.cs.
	/// </summary>
	internal abstract class ProgressNote_dataAccess : DataAccessBase<ProgressNote_rowdata>
	{
        private readonly IClock clock;

        public bool ExistsInUnit(Guid unitId)
        {
            var query = GetBasicTopSelect(false, "pn.createdInUnitFk = @unitId", "1");
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@unitId", DbType.Guid, unitId);

                return doSelectOneQuery(cmd) != null;
            }
        }

        public ProgressNote_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? NodaTime.SystemClock.Instance;
        }

        public void insert(ProgressNote_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var query = "insert [ProgressNote] (id, [patientFk], [serverChangeDate], [isDeleted], [createdInUnitFk]) values(@id, @patientFk, @serverChangeDate, @isDeleted, @createdInUnitFk)";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@createdInUnitFk", DbType.Guid, nullForNothing(row.createdInUnitFk));
                DoQuery(cmd);
            }
        }

        public void update(ProgressNote_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var query = "update [ProgressNote] set [patientFk] = @patientFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [createdInUnitFk] = @createdInUnitFk  where id = @id";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@createdInUnitFk", DbType.Guid, nullForNothing(row.createdInUnitFk));
                DoQuery(cmd);
            }
        }

        protected override List<ProgressNote_rowdata> ReadRows(IDataReader reader)
        {
            var rows = new List<ProgressNote_rowdata>();

            var idOrdinal = reader.GetOrdinal("id");
            var patientFkOrdinal = reader.GetOrdinal("patientFk");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
            var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
            var createdInUnitFkOrdinal = reader.GetOrdinal("createdInUnitFk");

            while (reader.Read())
            {
                var id = reader.GetGuid(idOrdinal);
                var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

                var row = new ProgressNote_rowdata(id, modSyncState, serverChangeDate);
                row.patientFk = reader.GetGuid(patientFkOrdinal);
                row.isDeleted = reader.GetBoolean(isDeletedOrdinal);
                row.createdInUnitFk = reader.GetGuid(createdInUnitFkOrdinal);
                rows.Add(row);
            }

            return rows;
        }

        protected override string tableName
        {
            get { return "[ProgressNote]"; }
        }

        protected override string tableNameAlias
        {
            get { return "[pn]"; }
        }

        protected override string standardColumns
        {
            get { return " [pn].[id], [pn].[patientFk], [pn].[modSyncState], [pn].[serverChangeDate], [pn].[isDeleted], [pn].[createdInUnitFk] "; }
        }

        protected override bool isSoftDelete
        {
            get { return true; }
        }
    }
}
