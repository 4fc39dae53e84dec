/*
 * Reads and writes PatientMergeLog rows, each pairing a source and a target patient id with a
 * server change time. The table has no modSyncState or isDeleted column. The row is built from id
 * and timestamp alone, update rewrites only the two patient ids and the timestamp, and
 * isSoftDelete is false. insert and update stamp serverChangeDate from the clock first, so the
 * caller's row carries the stored value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class PatientMergeLog_dataAccess
        : DataAccessBase<PatientMergeLog_rowdata>
    {
        /// <summary>
        /// Source of the serverChangeDate stamps; the system clock is used when the constructor
        /// gets none.
        /// </summary>
        private readonly NodaTime.IClock clock;

        public PatientMergeLog_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? NodaTime.SystemClock.Instance;
        }
        
        /// <summary>
        /// Overwrites row.serverChangeDate, truncated to centiseconds, before inserting it with
        /// both patient ids.
        /// </summary>
        public void insert(PatientMergeLog_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            String sql = @"insert [PatientMergeLog] (id, [sourcePatientFk], [targetPatientFk], [serverChangeDate]) values(@id, @sourcePatientFk, @targetPatientFk, @serverChangeDate)";
            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@sourcePatientFk", DbType.Guid, nullForNothing(row.sourcePatientFk));
                command.AddParameterWithValue("@targetPatientFk", DbType.Guid, nullForNothing(row.targetPatientFk));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(command);
            }
        }

        /// <summary>
        /// Unlike the other tables' updates, this sends no modSyncState, since the row has none.
        /// Only the two ids and the restamped time change for the matching id.
        /// </summary>
        public void update(PatientMergeLog_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            String sql = @"update [PatientMergeLog] set [sourcePatientFk] = @sourcePatientFk, [targetPatientFk] = @targetPatientFk, [serverChangeDate] = @serverChangeDate  where id = @id";
            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@sourcePatientFk", DbType.Guid, nullForNothing(row.sourcePatientFk));
                command.AddParameterWithValue("@targetPatientFk", DbType.Guid, nullForNothing(row.targetPatientFk));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(command);
            }
        }

        /// <summary>
        /// The row constructor takes just the id and timestamp. sourcePatientFk and targetPatientFk
        /// are read with no DBNull check, so both must be set in each stored row.
        /// </summary>
        protected override List<PatientMergeLog_rowdata> ReadRows(IDataReader reader)
        {
            List<PatientMergeLog_rowdata> result = new List<PatientMergeLog_rowdata>();
            int ordinal_id = reader.GetOrdinal("id");
            int ordinal_sourcePatientFk = reader.GetOrdinal("sourcePatientFk");
            int ordinal_targetPatientFk = reader.GetOrdinal("targetPatientFk");
            int ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            List<Tuple<String, Int32>> ordinals = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                Guid _id = reader.GetGuid(ordinal_id);
                NodaTime.Instant serverChangeDate = reader.GetDateTime(ordinal_serverChangeDate).ToInstantFromUtc();
                PatientMergeLog_rowdata row = new PatientMergeLog_rowdata(_id, serverChangeDate);
                row.sourcePatientFk = reader.GetGuid(ordinal_sourcePatientFk);
                row.targetPatientFk = reader.GetGuid(ordinal_targetPatientFk);
                result.Add(row);
            }
            return result;
        }

        protected override string tableName
        {
            get
            {
                return "[PatientMergeLog]";
            }
        }

        protected override string tableNameAlias
        {
            get
            {
                return "[pml]";
            }
        }

        protected override string standardColumns
        {
            get
            {
                // Lists exactly the four columns ReadRows looks up, prefixed with the
                // tableNameAlias value.
                return " [pml].[id], [pml].[sourcePatientFk], [pml].[targetPatientFk], [pml].[serverChangeDate] ";
            }
        }

        /// <summary>
        /// False: this table has no isDeleted column to filter on.
        /// </summary>
        protected override Boolean isSoftDelete
        {
            get
            {
                return false;
            }
        }
    }
}
