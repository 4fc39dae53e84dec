/*
 * Maps rows of the EncounterAttribute table, each linking an encounter key and an attribute type
 * key to a string value, to EncounterAttribute_rowdata objects and back, on top of DataAccessBase.
 * insert and update stamp the row's serverChangeDate from the injected clock, then send named
 * parameters through GetCommand and DoQuery. ReadRows converts a data reader into rows, reading
 * every column without NULL checks. The table name, alias and column list overrides give the base
 * class the select list that ReadRows looks up by name.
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
    /// Abstract, so its members are reached through a derived class.
    /// </summary>
    internal abstract class EncounterAttribute_dataAccess : DataAccessBase<EncounterAttribute_rowdata>
    {    
        /// <summary>
        /// Supplies serverChangeDate stamps, with SystemClock.Instance used when the constructor
        /// gets null.
        /// </summary>
        private readonly IClock clock;
        
        public EncounterAttribute_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }
        
        public void insert(EncounterAttribute_rowdata row) 
        {
            // The stamp is written onto the caller's row before the command is built, so the
            // object matches what is stored.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // modSyncState is not part of the insert; only update writes it.
            string sql = "insert [EncounterAttribute] (id, [encounterFk], [attributeTypeFk], [value], [serverChangeDate], [isDeleted]) values(@id, @encounterFk, @attributeTypeFk, @value, @serverChangeDate, @isDeleted)";
            using (IDbCommand command = GetCommand(sql)) {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@encounterFk", DbType.Guid, nullForNothing(row.encounterFk));
                command.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
                command.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(command);
            }
        }

        public void update(EncounterAttribute_rowdata row) 
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Both foreign keys and the value are overwritten from the row, so a partly filled row
            // object would replace stored data.
            string sql = "update [EncounterAttribute] set [encounterFk] = @encounterFk, [attributeTypeFk] = @attributeTypeFk, [value] = @value, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
                " where id = @id";
            using (IDbCommand command = GetCommand(sql)) {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@encounterFk", DbType.Guid, nullForNothing(row.encounterFk));
                command.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
                command.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
                // New stays New and any other state is saved as Changed, so a row loaded as New
                // keeps that state across edits.
                command.AddParameterWithValue("@modSyncState",DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(command);            
            }
        }
        
        protected override List<EncounterAttribute_rowdata> ReadRows(IDataReader reader) 
        {
            List<EncounterAttribute_rowdata> rows = new List<EncounterAttribute_rowdata>();
            // Ordinals are looked up once; a column missing from the reader makes GetOrdinal throw
            // before any row is read.
            int ixid = reader.GetOrdinal("id");
            int ixencounterFk = reader.GetOrdinal("encounterFk");
            int ixattributeTypeFk = reader.GetOrdinal("attributeTypeFk");
            int ixvalue = reader.GetOrdinal("value");
            int ixmodSyncState = reader.GetOrdinal("modSyncState");
            int ixserverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ixisDeleted = reader.GetOrdinal("isDeleted");
            var deferred = new List<Tuple<string, int>>();
            while (reader.Read()) {
                Guid id = reader.GetGuid(ixid);
                int tempMod = reader.GetInt32(ixmodSyncState);
                Instant lastServerChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ixserverChangeDate));
                bool isDeleted = reader.GetBoolean(ixisDeleted);
                ModSyncState modSyncState = (ModSyncState)tempMod;
                // Only id, the stored sync state and the converted serverChangeDate go into the
                // constructor; the foreign keys and value are set afterwards.
                EncounterAttribute_rowdata row = new EncounterAttribute_rowdata(id, (int)modSyncState, lastServerChangeDate);
                // encounterFk, attributeTypeFk and value have no IsDBNull check, so a NULL in any
                // of them makes the getter throw.
                row.encounterFk = reader.GetGuid(ixencounterFk);
                row.attributeTypeFk = reader.GetGuid(ixattributeTypeFk);
                row.value = reader.GetString(ixvalue);
                row.isDeleted = reader.GetBoolean(ixisDeleted);

                rows.Add(row);
            }

            return rows;
        }
        
        protected override string tableName {
            get { return @"[EncounterAttribute]"; }
        }
        
        protected override string tableNameAlias {
            // This alias prefixes every column in standardColumns, so the two must agree.
            get { return "[ea]"; }
        }

        protected override string standardColumns {
            get { return " [ea].[id], [ea].[encounterFk], [ea].[attributeTypeFk], [ea].[value], [ea].[modSyncState], [ea].[serverChangeDate], [ea].[isDeleted] "; }
        }
        
        protected override bool isSoftDelete {
            // Reported to DataAccessBase; the isDeleted column is written by both insert and
            // update.
            get { return true; }
        }

    }
}
