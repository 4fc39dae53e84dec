/*
 * Maps the PatientAttributeUserList table to PatientAttributeUserList_rowdata. insert and update
 * build parameterised SQL from a row, and ReadRows turns a result set back into rows. Both writes
 * first stamp the row's serverChangeDate from the clock, so the caller's object holds the value
 * that is stored. The table name, alias and column list are given to the base class for its select
 * building. ReadRows looks columns up by name, so any query feeding it must return all seven
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class PatientAttributeUserList_dataAccess
        : DataAccessBase<PatientAttributeUserList_rowdata>
    {
        /// <summary>
        /// Supplies the change timestamps and falls back to the system clock when none is passed;
        /// passing a fixed clock makes the stamped times predictable.
        /// </summary>
        private readonly NodaTime.IClock clock;

        public PatientAttributeUserList_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? NodaTime.SystemClock.Instance;
        }
        
        /// <summary>
        /// Overwrites row.serverChangeDate, truncated to centiseconds, before writing, so after the
        /// call the caller's row matches the stored value. modSyncState is not in the column list,
        /// so the table's default applies on insert.
        /// </summary>
        public void insert(PatientAttributeUserList_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            String sql = @"insert [PatientAttributeUserList] (id, [patientAttributeFk], [staffUserFk], [name], [isDeleted], [serverChangeDate]) values(@id, @patientAttributeFk, @staffUserFk, @name, @isDeleted, @serverChangeDate)";
            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@patientAttributeFk", DbType.Guid, nullForNothing(row.patientAttributeFk));
                command.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                // The instant is stored as a UTC DateTime; ReadRows reverses this with
                // ToInstantFromUtc.
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(command);
            }
        }

        /// <summary>
        /// Rewrites every mapped column of the row whose id matches, restamping serverChangeDate
        /// the same way insert does.
        /// </summary>
        public void update(PatientAttributeUserList_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            String sql = @"update [PatientAttributeUserList] set [patientAttributeFk] = @patientAttributeFk, [staffUserFk] = @staffUserFk, [name] = @name, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";
            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@patientAttributeFk", DbType.Guid, nullForNothing(row.patientAttributeFk));
                command.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                // A row that is still New stays New so it keeps that state; any other value,
                // Changed included, is written as Changed.
                command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState != (Int32)ModSyncState.New) ? (Int32)ModSyncState.Changed : (Int32)ModSyncState.New);
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(command);
            }
        }

        /// <summary>
        /// Ordinals are resolved once before the loop, and a missing column makes GetOrdinal throw
        /// before any row is read. Only staffUserFk is checked for DBNull, while
        /// patientAttributeFk, name and isDeleted are read directly, so each row must hold values
        /// for them.
        /// </summary>
        protected override List<PatientAttributeUserList_rowdata> ReadRows(IDataReader reader)
        {
            List<PatientAttributeUserList_rowdata> result = new List<PatientAttributeUserList_rowdata>();
            int ordinal_id = reader.GetOrdinal("id");
            int ordinal_patientAttributeFk = reader.GetOrdinal("patientAttributeFk");
            int ordinal_staffUserFk = reader.GetOrdinal("staffUserFk");
            int ordinal_name = reader.GetOrdinal("name");
            int ordinal_isDeleted = reader.GetOrdinal("isDeleted");
            int ordinal_modSyncState = reader.GetOrdinal("modSyncState");
            int ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            List<Tuple<String, Int32>> ordinals = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                Guid _id = reader.GetGuid(ordinal_id);
                Int32 sync = reader.GetInt32(ordinal_modSyncState);
                // The stored DateTime is treated as UTC, matching ToDateTimeUtc in insert and
                // update.
                NodaTime.Instant serverChangeDate = reader.GetDateTime(ordinal_serverChangeDate).ToInstantFromUtc();
                Boolean _isDeleted = reader.GetBoolean(ordinal_isDeleted);
                PatientAttributeUserList_rowdata row = new PatientAttributeUserList_rowdata(_id, sync, serverChangeDate);
                row.patientAttributeFk = reader.GetGuid(ordinal_patientAttributeFk);
                if (reader.IsDBNull(ordinal_staffUserFk))
                {
                    row.staffUserFk = null;
                }
                else
                {
                    row.staffUserFk = reader.GetGuid(ordinal_staffUserFk);
                }
                row.name = reader.GetString(ordinal_name);
                row.isDeleted = reader.GetBoolean(ordinal_isDeleted);
                result.Add(row);
            }
            return result;
        }

        protected override string tableName
        {
            get
            {
                return "[PatientAttributeUserList]";
            }
        }

        protected override string tableNameAlias
        {
            get
            {
                return "[paul]";
            }
        }

        protected override string standardColumns
        {
            get
            {
                // Every name here is one ReadRows looks up, and each carries the alias from
                // tableNameAlias, so these three members must change together.
                return " [paul].[id], [paul].[patientAttributeFk], [paul].[staffUserFk], [paul].[name], [paul].[isDeleted], [paul].[modSyncState], [paul].[serverChangeDate] ";
            }
        }

        /// <summary>
        /// Rows carry an isDeleted flag, which insert and update write directly from the row.
        /// </summary>
        protected override Boolean isSoftDelete
        {
            get
            {
                return true;
            }
        }
    }
}
