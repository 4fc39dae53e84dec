/*
 * Maps rows of the Encounter table, which ties a patient key, an assessment type version key and
 * an encounter identifier string, to Encounter_rowdata objects and back, on top of DataAccessBase.
 * insert and update stamp the row's serverChangeDate from the injected clock and run
 * named-parameter SQL through GetCommand and DoQuery. ReadRows turns a data reader into rows and
 * expects every column to be non-NULL. The table name, alias and column list overrides describe
 * the select list that ReadRows reads by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using NodaTime;
using Silhouette.DataAccess.Extensions;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Abstract, so insert, update and ReadRows are used through a derived class.
    /// </summary>
    internal abstract class Encounter_dataAccess : DataAccessBase<Encounter_rowdata>
    {    
        /// <summary>
        /// Supplies serverChangeDate stamps; a null constructor argument means
        /// SystemClock.Instance, and a fixed clock gives predictable stamps.
        /// </summary>
        private readonly IClock clock;
        
        public Encounter_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }
        
        public void insert(Encounter_rowdata row) 
        {
            // The truncated stamp is stored on the caller's row first, so the object and the
            // column hold the same value after the insert.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // No modSyncState column is listed, so insert leaves it to the table and only update
            // writes it.
            string sql = "insert [Encounter] (id, [patientFk], [serverChangeDate], [isDeleted], [assessmentTypeVersionFk], [encounterId]) values(@id, @patientFk, @serverChangeDate, @isDeleted, @assessmentTypeVersionFk, @encounterId)";
            using (IDbCommand command = GetCommand(sql)) {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
                command.AddParameterWithValue("@encounterId", DbType.String, nullForNothing(row.encounterId));
                DoQuery(command);
            }
        }

        public void update(Encounter_rowdata row) 
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Every non-key column, including encounterId and both foreign keys, is replaced from
            // the row object.
            string sql = "update [Encounter] set [patientFk] = @patientFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [assessmentTypeVersionFk] = @assessmentTypeVersionFk, [encounterId] = @encounterId " +
                " where id = @id";
            using (IDbCommand command = GetCommand(sql)) {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                // A New row stays New and any other state becomes Changed, so an unsynced row
                // loaded as New keeps that state across edits.
                command.AddParameterWithValue("@modSyncState",DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
                command.AddParameterWithValue("@encounterId", DbType.String, nullForNothing(row.encounterId));
                DoQuery(command);            
            }
        }
        
        protected override List<Encounter_rowdata> ReadRows(IDataReader reader) 
        {
            List<Encounter_rowdata> rows = new List<Encounter_rowdata>();
            // Each ordinal is resolved once before the loop; GetOrdinal throws for any name that
            // standardColumns does not select.
            int ixid = reader.GetOrdinal("id");
            int ixpatientFk = reader.GetOrdinal("patientFk");
            int ixmodSyncState = reader.GetOrdinal("modSyncState");
            int ixserverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ixisDeleted = reader.GetOrdinal("isDeleted");
            int ixassessmentTypeVersionFk = reader.GetOrdinal("assessmentTypeVersionFk");
            int ixencounterId = reader.GetOrdinal("encounterId");
            var deferred = new List<Tuple<string, int>>();
            while (reader.Read()) {
                Guid id = reader.GetGuid(ixid);
                int tempMod = reader.GetInt32(ixmodSyncState);
                Instant lastServerChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ixserverChangeDate));
                bool isDeleted = reader.GetBoolean(ixisDeleted);
                ModSyncState modSyncState = (ModSyncState)tempMod;
                // The constructor takes id, the stored sync state and serverChangeDate converted
                // to an Instant; the remaining fields follow.
                Encounter_rowdata row = new Encounter_rowdata(id, (int)modSyncState, lastServerChangeDate);
                // patientFk, assessmentTypeVersionFk and encounterId are read without IsDBNull
                // checks, so a NULL in any of them makes the getter throw.
                row.patientFk = reader.GetGuid(ixpatientFk);
                row.isDeleted = reader.GetBoolean(ixisDeleted);
                row.assessmentTypeVersionFk = reader.GetGuid(ixassessmentTypeVersionFk);
                row.encounterId = reader.GetString(ixencounterId);

                rows.Add(row);
            }

            return rows;
        }
        
        protected override string tableName {
            get { return @"[Encounter]"; }
        }
        
        protected override string tableNameAlias {
            // This alias prefixes every entry in standardColumns, so renaming it means editing
            // that list too.
            get { return "[e]"; }
        }

        protected override string standardColumns {
            get { return " [e].[id], [e].[patientFk], [e].[modSyncState], [e].[serverChangeDate], [e].[isDeleted], [e].[assessmentTypeVersionFk], [e].[encounterId] "; }
        }
        
        protected override bool isSoftDelete {
            // Reported to DataAccessBase; isDeleted is a column that insert and update both write.
            get { return true; }
        }

    }
}
