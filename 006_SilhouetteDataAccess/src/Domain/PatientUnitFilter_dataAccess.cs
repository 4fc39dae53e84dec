/*
 * Maps the PatientUnitFilter table, which pairs a staffUserFk with a unitFk, to
 * PatientUnitFilter_rowdata for DataAccessBase. Both insert and update stamp serverChangeDate on
 * the row from the injected clock, then bind it as a UTC DateTime alongside the two foreign keys;
 * update also sets modSyncState. ReadRows builds rows from the standardColumns selection. The
 * overrides give the base class the table name, the [puf] alias and a soft-delete flag of false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Properties;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Declared abstract, so it is used through a subclass; it holds the column mapping for
    /// PatientUnitFilter rows.
    /// </summary>
    abstract class PatientUnitFilter_dataAccess : DataAccessBase<PatientUnitFilter_rowdata>
    {
        private readonly IClock clock;
        
        /// <summary>
        /// Without a clock argument, timestamps come from SystemClock.Instance.
        /// </summary>
        public PatientUnitFilter_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }
        public void insert(PatientUnitFilter_rowdata row)
        {
            // Writing the stamp onto row first means the caller's object and the inserted
            // serverChangeDate agree.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Only four columns are inserted, and modSyncState is left out of the statement.
            string insertStatementText  = "insert [PatientUnitFilter] (id, [staffUserFk], [unitFk], [serverChangeDate]) values(@id, @staffUserFk, @unitFk, @serverChangeDate)";

            using (var insertStatement = GetCommand(insertStatementText)) {
                insertStatement.AddParameterWithValue("@id", DbType.Guid, row.id); 
                insertStatement.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk)); 
                insertStatement.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk)); 
                insertStatement.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(insertStatement);
            }
        }
        public void update(PatientUnitFilter_rowdata row)
        {
            // Each update replaces serverChangeDate with the current time.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            string updateStatementText = "update [PatientUnitFilter] set [staffUserFk] = @staffUserFk, [unitFk] = @unitFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";

            using (var updateStatement = GetCommand(updateStatementText)) {
                updateStatement.AddParameterWithValue("@id", DbType.Guid, row.id);
                updateStatement.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                updateStatement.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
                // Keeps New for a row not yet synced and turns every other state into Changed.
                updateStatement.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed); 
                updateStatement.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(updateStatement);
            }
        }

        /// <summary>
        /// Ordinals are resolved once, before any row is read, so a missing column fails up front.
        /// </summary>
        protected override List<PatientUnitFilter_rowdata> ReadRows(IDataReader reader)
        {
            List<PatientUnitFilter_rowdata> list = new List<PatientUnitFilter_rowdata>();
            int id = reader.GetOrdinal("id");
            int staffUserFk = reader.GetOrdinal("staffUserFk");
            int unitFk = reader.GetOrdinal("unitFk");
            int modSyncState = reader.GetOrdinal("modSyncState");
            int serverChangeDate = reader.GetOrdinal("serverChangeDate");
            var idTupleList = new List<Tuple<string, int>>();

            while (reader.Read())
            {
                var readid = reader.GetGuid(id);
                int readmodSyncState = reader.GetInt32(modSyncState);
                Instant readserverChangeDate = reader.GetDateTime(serverChangeDate).ToInstantFromUtc();
                // The constructor takes id, modSyncState and serverChangeDate; the two foreign
                // keys are assigned after.
                var readRow = new PatientUnitFilter_rowdata(readid, readmodSyncState, readserverChangeDate);
                // Both foreign keys are read with GetGuid and no DBNull check, so the selected
                // rows must have values in them.
                readRow.staffUserFk = reader.GetGuid(staffUserFk); 
                readRow.unitFk = reader.GetGuid(unitFk); 

                list.Add(readRow);
            }
            return list;
        }

        protected override string tableName => "[PatientUnitFilter]"; 
        protected override string tableNameAlias => "[puf]";

        /// <summary>
        /// Column names carry the [puf] alias and match the ordinals ReadRows looks up.
        /// </summary>
        protected override string standardColumns => " [puf].[id], [puf].[staffUserFk], [puf].[unitFk], [puf].[modSyncState], [puf].[serverChangeDate] ";

        /// <summary>
        /// False here; neither insert nor update writes an isDeleted column for this table.
        /// </summary>
        protected override bool isSoftDelete => false;
    }


}
