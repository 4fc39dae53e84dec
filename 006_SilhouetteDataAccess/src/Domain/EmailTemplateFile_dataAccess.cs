/*
 * Maps rows of the EmailTemplateFile table to EmailTemplateFile_rowdata objects and back, on top
 * of DataAccessBase. insert and update build parameterised SQL from a row and run it through
 * GetCommand and DoQuery, and both first stamp the row's serverChangeDate from the injected clock.
 * ReadRows turns a data reader into a list of rows. The overridden table name, alias and column
 * list tell the base class how to select the columns ReadRows looks up by name. The clock is the
 * only state the class keeps.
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
    /// Abstract, so it is used through a derived class that inherits insert, update and the read
    /// mapping.
    /// </summary>
    internal abstract class EmailTemplateFile_dataAccess : DataAccessBase<EmailTemplateFile_rowdata>
    {    
        /// <summary>
        /// Source of every serverChangeDate stamp; passing a fixed IClock to the constructor makes
        /// written stamps predictable, and null falls back to SystemClock.Instance.
        /// </summary>
        private readonly IClock clock;
        
        public EmailTemplateFile_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }
        
        public void insert(EmailTemplateFile_rowdata row) 
        {
            // The stamp is stored back on the caller's row before the SQL is built, so afterwards
            // the object holds exactly the value written to the column.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // No modSyncState column is listed, so insert never writes the row's own sync state;
            // only update sets it.
            string sql = "insert [EmailTemplateFile] (id, [fileName], [createdDate], [isDeleted], [serverChangeDate], [displayFilename], [subject]) values(@id, @fileName, @createdDate, @isDeleted, @serverChangeDate, @displayFilename, @subject)";
            using (IDbCommand command = GetCommand(sql)) {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@fileName", DbType.String, nullForNothing(row.fileName));
                command.AddParameterWithValue("@createdDate", DbType.DateTime, nullForNothing(row.createdDate));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@displayFilename", DbType.String, nullForNothing(row.displayFilename));
                command.AddParameterWithValue("@subject", DbType.String, nullForNothing(row.subject));
                DoQuery(command);
            }
        }

        public void update(EmailTemplateFile_rowdata row) 
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Every non-key column is set from the row, so the row object must carry all current
            // values, not only the changed ones.
            string sql = "update [EmailTemplateFile] set [fileName] = @fileName, [createdDate] = @createdDate, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [displayFilename] = @displayFilename, [subject] = @subject " +
                " where id = @id";
            using (IDbCommand command = GetCommand(sql)) {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@fileName", DbType.String, nullForNothing(row.fileName));
                command.AddParameterWithValue("@createdDate", DbType.DateTime, nullForNothing(row.createdDate));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                // A row in state New keeps New; any other state is written as Changed. A row read
                // as New and edited stays New, while one read in any other state becomes Changed.
                command.AddParameterWithValue("@modSyncState",DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
                command.AddParameterWithValue("@displayFilename", DbType.String, nullForNothing(row.displayFilename));
                command.AddParameterWithValue("@subject", DbType.String, nullForNothing(row.subject));
                DoQuery(command);            
            }
        }
        
        protected override List<EmailTemplateFile_rowdata> ReadRows(IDataReader reader) 
        {
            List<EmailTemplateFile_rowdata> rows = new List<EmailTemplateFile_rowdata>();
            // Ordinals are resolved once before the loop; GetOrdinal throws if the reader lacks a
            // column, so standardColumns must select every name looked up here.
            int ixid = reader.GetOrdinal("id");
            int ixfileName = reader.GetOrdinal("fileName");
            int ixcreatedDate = reader.GetOrdinal("createdDate");
            int ixisDeleted = reader.GetOrdinal("isDeleted");
            int ixserverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ixmodSyncState = reader.GetOrdinal("modSyncState");
            int ixdisplayFilename = reader.GetOrdinal("displayFilename");
            int ixsubject = reader.GetOrdinal("subject");
            var deferred = new List<Tuple<string, int>>();
            while (reader.Read()) {
                Guid id = reader.GetGuid(ixid);
                int tempMod = reader.GetInt32(ixmodSyncState);
                // id, the stored sync state and serverChangeDate go into the row's constructor;
                // the other fields are assigned after it.
                Instant lastServerChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ixserverChangeDate));
                bool isDeleted = reader.GetBoolean(ixisDeleted);
                // Casting the integer to ModSyncState and back leaves it unchanged and does not
                // check that it is a defined member.
                ModSyncState modSyncState = (ModSyncState)tempMod;
                EmailTemplateFile_rowdata row = new EmailTemplateFile_rowdata(id, (int)modSyncState, lastServerChangeDate);
                // fileName and displayFilename are read without an IsDBNull check, so a NULL there
                // makes GetString throw; createdDate and subject may be NULL and map to null.
                row.fileName = reader.GetString(ixfileName);
                if (reader.IsDBNull(ixcreatedDate)) {
                    row.createdDate = null;
                } else {
                    row.createdDate = reader.GetDateTimeUtc(ixcreatedDate);
                }
                row.isDeleted = reader.GetBoolean(ixisDeleted);
                row.displayFilename = reader.GetString(ixdisplayFilename);
                if (reader.IsDBNull(ixsubject)) {
                    row.subject = null;
                } else {
                    row.subject = reader.GetString(ixsubject);
                }

                rows.Add(row);
            }

            return rows;
        }
        
        protected override string tableName {
            get { return @"[EmailTemplateFile]"; }
        }
        
        protected override string tableNameAlias {
            // This alias prefixes every entry in standardColumns, so the two must change together.
            get { return "[etf]"; }
        }

        protected override string standardColumns {
            get { return " [etf].[id], [etf].[fileName], [etf].[createdDate], [etf].[isDeleted], [etf].[serverChangeDate], [etf].[modSyncState], [etf].[displayFilename], [etf].[subject] "; }
        }
        
        protected override bool isSoftDelete {
            // Reported to DataAccessBase; the table carries an isDeleted flag that both insert and
            // update write.
            get { return true; }
        }

    }
}
