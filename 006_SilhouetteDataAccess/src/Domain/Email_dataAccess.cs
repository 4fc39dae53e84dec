/*
 * Maps rows of the Email table, including its retry scheduling columns, to Email_rowdata objects
 * and back, on top of DataAccessBase. insert and update stamp the row's serverChangeDate from the
 * injected clock, then send every column as a named parameter through GetCommand and DoQuery.
 * ReadRows converts a data reader into a list of rows, turning NULL in the nullable columns into
 * null fields. The table name, alias and column list overrides give the base class the select list
 * that ReadRows expects.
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
    /// Abstract, so insert, update and the read mapping are used through a derived class.
    /// </summary>
    internal abstract class Email_dataAccess : DataAccessBase<Email_rowdata>
    {    
        /// <summary>
        /// Supplies serverChangeDate stamps; when the constructor gets null it uses
        /// SystemClock.Instance, and a fixed clock makes the stamps predictable.
        /// </summary>
        private readonly IClock clock;
        
        public Email_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }
        
        public void insert(Email_rowdata row) 
        {
            // The truncated stamp is written onto the caller's row first, so the object and the
            // stored column end up holding the same value.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // [to] is bracketed because TO is a reserved word in T-SQL; modSyncState is not in the
            // column list, so insert leaves it to the table.
            string sql = "insert [Email] (id, [subject], [body], [to], [created], [systemEventId], [status], [isDeleted], [serverChangeDate], [retryFrequency], [nextRetryDate], [lastRetryDate], [type]) values(@id, @subject, @body, @to, @created, @systemEventId, @status, @isDeleted, @serverChangeDate, @retryFrequency, @nextRetryDate, @lastRetryDate, @type)";
            using (IDbCommand command = GetCommand(sql)) {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@subject", DbType.String, nullForNothing(row.subject));
                command.AddParameterWithValue("@body", DbType.String, nullForNothing(row.body));
                command.AddParameterWithValue("@to", DbType.String, nullForNothing(row.to));
                command.AddParameterWithValue("@created", DbType.DateTime, nullForNothing(row.created));
                command.AddParameterWithValue("@systemEventId", DbType.Guid, nullForNothing(row.systemEventId));
                command.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@retryFrequency", DbType.Int32, nullForNothing(row.retryFrequency));
                command.AddParameterWithValue("@nextRetryDate", DbType.DateTime, nullForNothing(row.nextRetryDate));
                command.AddParameterWithValue("@lastRetryDate", DbType.DateTime, nullForNothing(row.lastRetryDate));
                command.AddParameterWithValue("@type", DbType.Int32, nullForNothing(row.type));
                DoQuery(command);
            }
        }

        public void update(Email_rowdata row) 
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Every non-key column is overwritten, including the retry schedule and status, so the
            // row passed in must hold all current values.
            string sql = "update [Email] set [subject] = @subject, [body] = @body, [to] = @to, [created] = @created, [systemEventId] = @systemEventId, [status] = @status, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [retryFrequency] = @retryFrequency, [nextRetryDate] = @nextRetryDate, [lastRetryDate] = @lastRetryDate, [type] = @type " +
                " where id = @id";
            using (IDbCommand command = GetCommand(sql)) {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@subject", DbType.String, nullForNothing(row.subject));
                command.AddParameterWithValue("@body", DbType.String, nullForNothing(row.body));
                command.AddParameterWithValue("@to", DbType.String, nullForNothing(row.to));
                command.AddParameterWithValue("@created", DbType.DateTime, nullForNothing(row.created));
                command.AddParameterWithValue("@systemEventId", DbType.Guid, nullForNothing(row.systemEventId));
                command.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                // State New is kept as New and any other state becomes Changed; a row loaded with
                // New and edited stays New, while one loaded in any other state is saved as
                // Changed.
                command.AddParameterWithValue("@modSyncState",DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
                command.AddParameterWithValue("@retryFrequency", DbType.Int32, nullForNothing(row.retryFrequency));
                command.AddParameterWithValue("@nextRetryDate", DbType.DateTime, nullForNothing(row.nextRetryDate));
                command.AddParameterWithValue("@lastRetryDate", DbType.DateTime, nullForNothing(row.lastRetryDate));
                command.AddParameterWithValue("@type", DbType.Int32, nullForNothing(row.type));
                DoQuery(command);            
            }
        }
        
        protected override List<Email_rowdata> ReadRows(IDataReader reader) 
        {
            List<Email_rowdata> rows = new List<Email_rowdata>();
            // Columns are located by name once before reading, so their order in standardColumns
            // does not matter, but a missing name makes GetOrdinal throw.
            int ixid = reader.GetOrdinal("id");
            int ixsubject = reader.GetOrdinal("subject");
            int ixbody = reader.GetOrdinal("body");
            int ixto = reader.GetOrdinal("to");
            int ixcreated = reader.GetOrdinal("created");
            int ixsystemEventId = reader.GetOrdinal("systemEventId");
            int ixstatus = reader.GetOrdinal("status");
            int ixisDeleted = reader.GetOrdinal("isDeleted");
            int ixserverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ixmodSyncState = reader.GetOrdinal("modSyncState");
            int ixretryFrequency = reader.GetOrdinal("retryFrequency");
            int ixnextRetryDate = reader.GetOrdinal("nextRetryDate");
            int ixlastRetryDate = reader.GetOrdinal("lastRetryDate");
            int ixtype = reader.GetOrdinal("type");
            var deferred = new List<Tuple<string, int>>();
            while (reader.Read()) {
                Guid id = reader.GetGuid(ixid);
                int tempMod = reader.GetInt32(ixmodSyncState);
                // The row constructor takes id, the stored sync state and serverChangeDate
                // converted to an Instant; everything else is assigned afterwards.
                Instant lastServerChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ixserverChangeDate));
                bool isDeleted = reader.GetBoolean(ixisDeleted);
                // The int to ModSyncState to int cast round trip keeps the stored number as is and
                // does not check it against the enum's members.
                ModSyncState modSyncState = (ModSyncState)tempMod;
                Email_rowdata row = new Email_rowdata(id, (int)modSyncState, lastServerChangeDate);
                // subject, body, to and created are read with no IsDBNull check, so a NULL in any
                // of them makes the typed getter throw.
                row.subject = reader.GetString(ixsubject);
                row.body = reader.GetString(ixbody);
                row.to = reader.GetString(ixto);
                row.created = reader.GetDateTimeUtc(ixcreated);
                // systemEventId is the first nullable column; NULL becomes a null Guid? instead of
                // reaching GetGuid, which would throw.
                if (reader.IsDBNull(ixsystemEventId)) {
                    row.systemEventId = null;
                } else {
                    row.systemEventId = reader.GetGuid(ixsystemEventId);
                }
                row.status = reader.GetInt32(ixstatus);
                row.isDeleted = reader.GetBoolean(ixisDeleted);
                // Each of the three retry columns is tested for NULL on its own, so any mix of
                // present and absent retry values is read back as stored.
                if (reader.IsDBNull(ixretryFrequency)) {
                    row.retryFrequency = null;
                } else {
                    row.retryFrequency = reader.GetInt32(ixretryFrequency);
                }
                if (reader.IsDBNull(ixnextRetryDate)) {
                    row.nextRetryDate = null;
                } else {
                    row.nextRetryDate = reader.GetDateTimeUtc(ixnextRetryDate);
                }
                if (reader.IsDBNull(ixlastRetryDate)) {
                    row.lastRetryDate = null;
                } else {
                    row.lastRetryDate = reader.GetDateTimeUtc(ixlastRetryDate);
                }
                // type, like status, is read with no NULL check, so both columns must hold a
                // value.
                row.type = reader.GetInt32(ixtype);

                rows.Add(row);
            }

            return rows;
        }
        
        protected override string tableName {
            get { return @"[Email]"; }
        }
        
        protected override string tableNameAlias {
            // This alias prefixes every entry in standardColumns; changing one means changing the
            // other.
            get { return "[e]"; }
        }

        protected override string standardColumns {
            get { return " [e].[id], [e].[subject], [e].[body], [e].[to], [e].[created], [e].[systemEventId], [e].[status], [e].[isDeleted], [e].[serverChangeDate], [e].[modSyncState], [e].[retryFrequency], [e].[nextRetryDate], [e].[lastRetryDate], [e].[type] "; }
        }
        
        protected override bool isSoftDelete {
            // Reported to DataAccessBase; the table has an isDeleted column that both insert and
            // update write.
            get { return true; }
        }

    }
}
