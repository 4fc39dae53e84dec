/*
 * Reads and writes the ClinicalExport table, whose rows hold an export type and status, a creation
 * time, an optional from/to range, a file name, a job id and foreign keys to patient, staff user
 * and assessment type version. insert and update take their serverChangeDate from the injected
 * clock and send all fourteen columns as typed parameters. ReadRows rebuilds
 * ClinicalExport_rowdata objects from a reader, allowing NULL in five of the columns. delete
 * overrides the base version: a hard delete is passed on unchanged, while a soft delete only sets
 * isDeleted and restamps serverChangeDate in SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>Data access class for ClinicalExport.</summary>
    internal abstract class ClinicalExport_dataAccess : DataAccessBase<ClinicalExport_rowdata>
    {
        /// <summary>
        /// Source of the timestamp written to serverChangeDate by insert and update; delete does
        /// not use it.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// With hardDelete true the call goes straight to the base delete with true; otherwise the
        /// row stays in the table and is marked deleted, and the base method is not called.
        /// </summary>
        public override void delete(Guid id, bool hardDelete)
        {
            if (hardDelete)
            {
                base.delete(id, true);
            }
            else
            {
                // GetCommand is called without text because the text is assigned on the next line;
                // tableName is a constant of this class, so interpolating it adds no caller input
                // to the SQL, while id stays a parameter.
                using (IDbCommand command = GetCommand())
                {
                    // serverChangeDate here comes from the database's getutcdate(), not from the
                    // injected clock, so a fixed IClock does not govern this timestamp; no
                    // in-memory row is updated either.
                    command.CommandText = $"update {tableName} set isDeleted = 1, serverChangeDate = getutcdate() where id = @id";
                    command.AddParameterWithValue("@id", DbType.Guid, id);
                    DoQuery(command);
                }
            }
        }

        /// <summary>
        /// A null clock falls back to SystemClock.Instance; a fixed IClock makes the insert and
        /// update stamps predictable.
        /// </summary>
        public ClinicalExport_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) =>
            this.clock = clock ?? SystemClock.Instance;

        #region Standard and Custom Generated Methods

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public void insert(ClinicalExport_rowdata row)
        {
            // The stamp is written onto the caller's row before the command runs, so the row keeps
            // it even if DoQuery fails; it passes through TruncateToCentiseconds first.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            const string finalCommandText =
            @"insert [ClinicalExport] (id, [exportType], [status], [createdDateTime], [fromDateTime], [toDateTime], [fileName], [hangFireJobId], [patientFk], [staffUserFk], [isDeleted], [serverChangeDate], [isDataArchive], [assessmentTypeVersionFk]) values(@id, @exportType, @status, @createdDateTime, @fromDateTime, @toDateTime, @fileName, @hangFireJobId, @patientFk, @staffUserFk, @isDeleted, @serverChangeDate, @isDataArchive, @assessmentTypeVersionFk)";

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                // exportType and status are sent as Int32 and read back with GetInt32, so changing
                // either DbType means changing ReadRows as well.
                command.AddParameterWithValue("@exportType", DbType.Int32, nullForNothing(row.exportType));
                command.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
                // createdDateTime is typed DateTime while fromDateTime and toDateTime are
                // DateTimeOffset, so only the two range bounds carry an offset into the database.
                command.AddParameterWithValue("@createdDateTime", DbType.DateTime, nullForNothing(row.createdDateTime));
                command.AddParameterWithValue("@fromDateTime", DbType.DateTimeOffset, nullForNothing(row.fromDateTime));
                command.AddParameterWithValue("@toDateTime", DbType.DateTimeOffset, nullForNothing(row.toDateTime));
                command.AddParameterWithValue("@fileName", DbType.String, nullForNothing(row.fileName));
                command.AddParameterWithValue("@hangFireJobId", DbType.String, nullForNothing(row.hangFireJobId));
                command.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                command.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                // The Instant is sent as a UTC DateTime, and ReadRows converts it back with
                // DateHelper.ToInstantFromUtc.
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDataArchive", DbType.Boolean, nullForNothing(row.isDataArchive));
                command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));

                DoQuery(command);
            }
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public void update(ClinicalExport_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Every non-key column, including isDeleted and serverChangeDate, is overwritten from
            // the row; a caller must pass a fully populated row, and id only selects which row
            // changes.
            const string finalCommandText =
            @"update [ClinicalExport] set [exportType] = @exportType, [status] = @status, [createdDateTime] = @createdDateTime, [fromDateTime] = @fromDateTime, [toDateTime] = @toDateTime, [fileName] = @fileName, [hangFireJobId] = @hangFireJobId, [patientFk] = @patientFk, [staffUserFk] = @staffUserFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [isDataArchive] = @isDataArchive, [assessmentTypeVersionFk] = @assessmentTypeVersionFk  where id = @id";

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@exportType", DbType.Int32, nullForNothing(row.exportType));
                command.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
                command.AddParameterWithValue("@createdDateTime", DbType.DateTime, nullForNothing(row.createdDateTime));
                command.AddParameterWithValue("@fromDateTime", DbType.DateTimeOffset, nullForNothing(row.fromDateTime));
                command.AddParameterWithValue("@toDateTime", DbType.DateTimeOffset, nullForNothing(row.toDateTime));
                command.AddParameterWithValue("@fileName", DbType.String, nullForNothing(row.fileName));
                command.AddParameterWithValue("@hangFireJobId", DbType.String, nullForNothing(row.hangFireJobId));
                command.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                command.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDataArchive", DbType.Boolean, nullForNothing(row.isDataArchive));
                command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));

                DoQuery(command);
            }
        }

        protected override List<ClinicalExport_rowdata> ReadRows(IDataReader reader)
        {
            List<ClinicalExport_rowdata> results = new List<ClinicalExport_rowdata>();

            // Each ordinal is looked up once before the loop; a missing column makes GetOrdinal
            // throw even if no rows come back.
            int ordinalId = reader.GetOrdinal("id");
            int ordinalExportType = reader.GetOrdinal("exportType");
            int ordinalStatus = reader.GetOrdinal("status");
            int ordinalCreatedDateTime = reader.GetOrdinal("createdDateTime");
            int ordinalFromDateTime = reader.GetOrdinal("fromDateTime");
            int ordinalToDateTime = reader.GetOrdinal("toDateTime");
            int ordinalFileName = reader.GetOrdinal("fileName");
            int ordinalHangFireJobId = reader.GetOrdinal("hangFireJobId");
            int ordinalPatientFk = reader.GetOrdinal("patientFk");
            int ordinalStaffUserFk = reader.GetOrdinal("staffUserFk");
            int ordinalIsDeleted = reader.GetOrdinal("isDeleted");
            int ordinalServerChangeDate = reader.GetOrdinal("serverChangeDate");
            int ordinalIsDataArchive = reader.GetOrdinal("isDataArchive");
            int ordinalAssessmentTypeVersionFk = reader.GetOrdinal("assessmentTypeVersionFk");

            while (reader.Read())
            {
                // id and serverChangeDate are read first because the row constructor takes them;
                // the other fields are set in the initializer.
                Guid newId = reader.GetGuid(ordinalId);
                Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ordinalServerChangeDate));

                // fromDateTime, toDateTime, fileName, hangFireJobId and patientFk are checked with
                // IsDBNull and become null; exportType, status, createdDateTime, staffUserFk,
                // isDeleted, isDataArchive and assessmentTypeVersionFk are read directly and must
                // hold a value in every returned row.
                ClinicalExport_rowdata newRow = new ClinicalExport_rowdata(newId, serverChangeDate)
                {
                    exportType = reader.GetInt32(ordinalExportType),
                    status = reader.GetInt32(ordinalStatus),
                    createdDateTime = reader.GetDateTimeUtc(ordinalCreatedDateTime),
                    fromDateTime = reader.IsDBNull(ordinalFromDateTime) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(ordinalFromDateTime),
                    toDateTime = reader.IsDBNull(ordinalToDateTime) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(ordinalToDateTime),
                    fileName = reader.IsDBNull(ordinalFileName) ? (string)null : reader.GetString(ordinalFileName),
                    hangFireJobId = reader.IsDBNull(ordinalHangFireJobId) ? (string)null : reader.GetString(ordinalHangFireJobId),
                    patientFk = reader.IsDBNull(ordinalPatientFk) ? (Guid?)null : reader.GetGuid(ordinalPatientFk),
                    staffUserFk = reader.GetGuid(ordinalStaffUserFk),
                    isDeleted = reader.GetBoolean(ordinalIsDeleted),
                    isDataArchive = reader.GetBoolean(ordinalIsDataArchive),
                    assessmentTypeVersionFk = reader.GetGuid(ordinalAssessmentTypeVersionFk)
                };

                results.Add(newRow);
            }

            return results;
        }

        protected override string tableName => "[ClinicalExport]";

        protected override string tableNameAlias => "[ce]";

        /// <summary>
        /// The [ce] alias on each column must match tableNameAlias; the padding spaces let the list
        /// be dropped into select text.
        /// </summary>
        protected override string standardColumns => " [ce].[id], [ce].[exportType], [ce].[status], [ce].[createdDateTime], [ce].[fromDateTime], [ce].[toDateTime], [ce].[fileName], [ce].[hangFireJobId], [ce].[patientFk], [ce].[staffUserFk], [ce].[isDeleted], [ce].[serverChangeDate], [ce].[isDataArchive], [ce].[assessmentTypeVersionFk] ";

        /// <summary>
        /// True, matching the isDeleted column this table carries and the soft path in delete.
        /// </summary>
        protected override bool isSoftDelete => true;

        #endregion
    }
}
