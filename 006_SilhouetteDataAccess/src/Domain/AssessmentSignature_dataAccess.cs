/*
 * Reads and writes rows of the AssessmentSignature table on top of DataAccessBase. Queries start
 * from the base class's standard select, which is given the tableName, tableNameAlias and
 * standardColumns overrides below. The base passes reader results to ReadRows, which maps them
 * into AssessmentSignature_rowdata objects. insert and update both stamp serverChangeDate from the
 * clock set in the constructor before sending every column as a parameter.
 */
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using NodaTime;
using System;
using System.Collections.Generic;
using System.Data;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class AssessmentSignature_dataAccess : DataAccessBase<AssessmentSignature_rowdata>
    {
        /// <summary>
        /// Every serverChangeDate written by insert and update comes from this clock, so passing a
        /// fixed IClock to the constructor makes those stamps predictable.
        /// </summary>
        private readonly IClock clock;

        public AssessmentSignature_rowdata GetByAssessment(Guid assessmentId)
        {
            // The assessment id is compared against the seriesFk column. The false argument is the
            // returnDeletedRows flag of GetStandardSelect.
            string selectSql = GetStandardSelect(false, "seriesFk = @assessmentId");
            using (IDbCommand cmd = GetCommand(selectSql))
            {
                cmd.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);
                return doSelectOneQuery(cmd);
            }
        }

        public AssessmentSignature_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess)
        {
            // With no clock given, the real system clock is used.
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(AssessmentSignature_rowdata row)
        {
            // The truncated instant is stored on the row as well as sent as a parameter, so after
            // the call the caller's object holds the same value that was written.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // modSyncState is not in the column list, so an insert never sets it from the row.
            string insertSql = "insert [AssessmentSignature] (id, [seriesFk], [staffUserFk], [fullName], [medicalCredentials], [signedDate], [serverChangeDate], [isDeleted]) values(@id, @seriesFk, @staffUserFk, @fullName, @medicalCredentials, @signedDate, @serverChangeDate, @isDeleted)";
            using (IDbCommand cmd = GetCommand(insertSql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
                cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                cmd.AddParameterWithValue("@fullName", DbType.String, nullForNothing(row.fullName));
                cmd.AddParameterWithValue("@medicalCredentials", DbType.String, nullForNothing(row.medicalCredentials));
                cmd.AddParameterWithValue("@signedDate", DbType.DateTime, nullForNothing(row.signedDate));
                // serverChangeDate is passed without nullForNothing because it was always assigned
                // just above.
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(cmd);
            }
        }

        public void update(AssessmentSignature_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Every column is overwritten, not only changed ones. An id with no matching row makes
            // the statement change nothing rather than fail.
            string updateSql = "update [AssessmentSignature] set [seriesFk] = @seriesFk, [staffUserFk] = @staffUserFk, [fullName] = @fullName, [medicalCredentials] = @medicalCredentials, [signedDate] = @signedDate, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
            using (IDbCommand cmd = GetCommand(updateSql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
                cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                cmd.AddParameterWithValue("@fullName", DbType.String, nullForNothing(row.fullName));
                cmd.AddParameterWithValue("@medicalCredentials", DbType.String, nullForNothing(row.medicalCredentials));
                cmd.AddParameterWithValue("@signedDate", DbType.DateTime, nullForNothing(row.signedDate));
                // Only the value 2 is kept. Any other value is written as 1, so a row read with
                // modSyncState 0 or 3 is saved with 1.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == 2 ? 2 : 1));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(cmd);
            }
        }

        protected override List<AssessmentSignature_rowdata> ReadRows(IDataReader reader)
        {
            List<AssessmentSignature_rowdata> result = new List<AssessmentSignature_rowdata>();
            // Column positions are looked up once, before the loop, instead of by name for every
            // row. A column missing from the select fails here, before any row is read.
            int ordinalForId = reader.GetOrdinal("id");
            int ordinalFor_seriesFk = reader.GetOrdinal("seriesFk");
            int ordinalFor_staffUserFk = reader.GetOrdinal("staffUserFk");
            int ordinalFor_fullName = reader.GetOrdinal("fullName");
            int ordinalFor_medicalCredentials = reader.GetOrdinal("medicalCredentials");
            int ordinalFor_signedDate = reader.GetOrdinal("signedDate");
            int ordinalFor_modSyncState = reader.GetOrdinal("modSyncState");
            int ordinalFor_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ordinalFor_isDeleted = reader.GetOrdinal("isDeleted");
            List<Tuple<string, int>> customOrdinals = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                Guid id = reader.GetGuid(ordinalForId);
                int modSyncState = reader.GetInt32(ordinalFor_modSyncState);
                // The stored value is treated as UTC and turned into a NodaTime Instant, the form
                // insert and update write back through ToDateTimeUtc.
                Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ordinalFor_serverChangeDate));
                bool isDeleted = reader.GetBoolean(ordinalFor_isDeleted);
                // The constructor takes only id, modSyncState and serverChangeDate. The remaining
                // fields are set one by one after it.
                AssessmentSignature_rowdata row = new AssessmentSignature_rowdata(id, modSyncState, serverChangeDate);
                row.seriesFk = reader.GetGuid(ordinalFor_seriesFk);
                row.staffUserFk = reader.GetGuid(ordinalFor_staffUserFk);
                row.fullName = reader.GetString(ordinalFor_fullName);
                // medicalCredentials is the only column here checked for NULL before reading. The
                // other columns are read as if they always hold a value.
                if (reader.IsDBNull(ordinalFor_medicalCredentials))
                {
                    row.medicalCredentials = null;
                }
                else
                {
                    row.medicalCredentials = reader.GetString(ordinalFor_medicalCredentials);
                }
                row.signedDate = reader.GetDateTimeUtc(ordinalFor_signedDate);
                row.isDeleted = reader.GetBoolean(ordinalFor_isDeleted);
                result.Add(row);
            }
            return result;
        }

        protected override string tableName
        {
            get { return "[AssessmentSignature]"; }
        }

        protected override string tableNameAlias
        {
            get { return "[as]"; }
        }

        protected override string standardColumns
        {
            // Each column carries the [as] prefix from tableNameAlias, so changing the alias means
            // changing every entry here too.
            get { return " [as].[id], [as].[seriesFk], [as].[staffUserFk], [as].[fullName], [as].[medicalCredentials], [as].[signedDate], [as].[modSyncState], [as].[serverChangeDate], [as].[isDeleted] "; }
        }

        protected override bool isSoftDelete
        {
            // The table's isDeleted column is written by both insert and update.
            get { return true; }
        }

    }
}
