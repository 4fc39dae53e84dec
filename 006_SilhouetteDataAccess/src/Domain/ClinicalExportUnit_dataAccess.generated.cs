/*
 * Maps rows of the ClinicalExportUnit table, each holding two Guid foreign keys and a soft-delete
 * flag, to and from ClinicalExportUnit_rowdata. insert and update both stamp the row with the
 * current clock instant before building a parameterised command, so the caller's row object ends
 * up holding the serverChangeDate that was written. ReadRows turns a reader into a list of rows.
 * The table name, alias, column list and soft-delete flag are supplied to DataAccessBase through
 * overrides.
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
    /// <summary>Data access class for ClinicalExportUnit.</summary>
    internal abstract class ClinicalExportUnit_dataAccess : DataAccessBase<ClinicalExportUnit_rowdata>
    {
        /// <summary>
        /// Source of the timestamp written to serverChangeDate by insert and update; fixed at
        /// construction.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// A null clock falls back to SystemClock.Instance, so passing a fixed IClock is the way to
        /// make the stamped serverChangeDate predictable.
        /// </summary>
        public ClinicalExportUnit_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) =>
            this.clock = clock ?? SystemClock.Instance;

        #region Standard and Custom Generated Methods

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public void insert(ClinicalExportUnit_rowdata row)
        {
            // The stamp is assigned to the row before any SQL runs, so the row keeps the new value
            // even if DoQuery then fails; it passes through TruncateToCentiseconds before being
            // stored.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            const string finalCommandText =
            @"insert [ClinicalExportUnit] (id, [clinicalExportFk], [unitFk], [isDeleted], [serverChangeDate]) values(@id, @clinicalExportFk, @unitFk, @isDeleted, @serverChangeDate)";

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                // id and serverChangeDate are passed as they are, while every other value is
                // routed through nullForNothing.
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@clinicalExportFk", DbType.Guid, nullForNothing(row.clinicalExportFk));
                command.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                // The Instant is converted to a UTC DateTime here and ReadRows turns it back with
                // DateHelper.ToInstantFromUtc, so the column holds UTC.
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

                DoQuery(command);
            }
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public void update(ClinicalExportUnit_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Every non-key column is overwritten from the row, so a caller changing one field
            // must pass a row whose other fields still hold their current values; id only selects
            // the row.
            const string finalCommandText =
            @"update [ClinicalExportUnit] set [clinicalExportFk] = @clinicalExportFk, [unitFk] = @unitFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate  where id = @id";

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@clinicalExportFk", DbType.Guid, nullForNothing(row.clinicalExportFk));
                command.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

                DoQuery(command);
            }
        }

        protected override List<ClinicalExportUnit_rowdata> ReadRows(IDataReader reader)
        {
            List<ClinicalExportUnit_rowdata> results = new List<ClinicalExportUnit_rowdata>();

            // Ordinals are resolved once before the loop and reused for each row; GetOrdinal
            // throws if the result set lacks one of these columns, even when it has no rows.
            int ordinalId = reader.GetOrdinal("id");
            int ordinalClinicalExportFk = reader.GetOrdinal("clinicalExportFk");
            int ordinalUnitFk = reader.GetOrdinal("unitFk");
            int ordinalIsDeleted = reader.GetOrdinal("isDeleted");
            int ordinalServerChangeDate = reader.GetOrdinal("serverChangeDate");

            while (reader.Read())
            {
                Guid newId = reader.GetGuid(ordinalId);
                Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ordinalServerChangeDate));

                // All three remaining columns are read without an IsDBNull check, so every
                // returned row must hold a value in clinicalExportFk, unitFk and isDeleted.
                ClinicalExportUnit_rowdata newRow = new ClinicalExportUnit_rowdata(newId, serverChangeDate)
                {
                    clinicalExportFk = reader.GetGuid(ordinalClinicalExportFk),
                    unitFk = reader.GetGuid(ordinalUnitFk),
                    isDeleted = reader.GetBoolean(ordinalIsDeleted)
                };

                results.Add(newRow);
            }

            return results;
        }

        protected override string tableName => "[ClinicalExportUnit]";

        protected override string tableNameAlias => "[ceu]";

        /// <summary>
        /// The leading and trailing spaces let the list be spliced into larger SQL text; each
        /// column is qualified with the [ceu] alias from tableNameAlias, so the two must change
        /// together.
        /// </summary>
        protected override string standardColumns => " [ceu].[id], [ceu].[clinicalExportFk], [ceu].[unitFk], [ceu].[isDeleted], [ceu].[serverChangeDate] ";

        protected override bool isSoftDelete => true;

        #endregion
    }
}
