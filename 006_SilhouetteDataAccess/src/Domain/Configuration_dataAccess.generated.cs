/*
 * Persists name/value entries in the Configuration table, along with an integer modSyncState and a
 * syncAllowed flag. insert and update stamp serverChangeDate from the injected clock before
 * sending parameters; update also writes modSyncState in a normalised form, which insert does not
 * send. ReadRows passes id, modSyncState and serverChangeDate to the row constructor and fills the
 * rest through an initializer. The soft-delete flag is false, and the table has no isDeleted
 * column.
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
    /// <summary>Data access class for Configuration.</summary>
    internal abstract class Configuration_dataAccess : DataAccessBase<Configuration_rowdata>
    {
        /// <summary>
        /// Supplies the instant stamped into serverChangeDate by insert and update.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// Without an explicit clock the system clock is used; injecting one fixes the stamped
        /// time.
        /// </summary>
        public Configuration_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) =>
            this.clock = clock ?? SystemClock.Instance;

        #region Standard and Custom Generated Methods

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public void insert(Configuration_rowdata row)
        {
            // The caller's row receives the stamp before the command runs, after
            // TruncateToCentiseconds has been applied.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            const string finalCommandText =
            @"insert [Configuration] (id, [name], [value], [serverChangeDate], [syncAllowed]) values(@id, @name, @value, @serverChangeDate, @syncAllowed)";

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                // The insert column list has no modSyncState, so insert sends no value for it.
                command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
                command.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@syncAllowed", DbType.Boolean, nullForNothing(row.syncAllowed));

                DoQuery(command);
            }
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public void update(Configuration_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // All non-key columns are rewritten from the row, so a partly filled row overwrites
            // stored values; id only picks the row.
            const string finalCommandText =
            @"update [Configuration] set [name] = @name, [value] = @value, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [syncAllowed] = @syncAllowed  where id = @id";

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
                command.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
                // Only 2 is passed through unchanged; any other modSyncState, such as 0, 1 or 5,
                // is written as 1.
                command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@syncAllowed", DbType.Boolean, nullForNothing(row.syncAllowed));

                DoQuery(command);
            }
        }

        /// <summary>
        /// A NULL in name or value is read back as null.
        /// </summary>
        protected override List<Configuration_rowdata> ReadRows(IDataReader reader)
        {
            List<Configuration_rowdata> results = new List<Configuration_rowdata>();

            // Ordinals are resolved once and reused for every row; a missing column makes
            // GetOrdinal throw before reading starts.
            int ordinalId = reader.GetOrdinal("id");
            int ordinalName = reader.GetOrdinal("name");
            int ordinalValue = reader.GetOrdinal("value");
            int ordinalModSyncState = reader.GetOrdinal("modSyncState");
            int ordinalServerChangeDate = reader.GetOrdinal("serverChangeDate");
            int ordinalSyncAllowed = reader.GetOrdinal("syncAllowed");

            while (reader.Read())
            {
                Guid newId = reader.GetGuid(ordinalId);
                // modSyncState is read as a non-nullable Int32, so the column must hold a value in
                // every returned row.
                int modSyncState = reader.GetInt32(ordinalModSyncState);
                Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ordinalServerChangeDate));

                // syncAllowed has no IsDBNull check and must therefore be non-NULL in every row.
                Configuration_rowdata newRow = new Configuration_rowdata(newId, modSyncState, serverChangeDate)
                {
                    name = reader.IsDBNull(ordinalName) ? null : reader.GetString(ordinalName),
                    value = reader.IsDBNull(ordinalValue) ? null : reader.GetString(ordinalValue),
                    syncAllowed = reader.GetBoolean(ordinalSyncAllowed)
                };

                results.Add(newRow);
            }

            return results;
        }

        protected override string tableName => "[Configuration]";

        protected override string tableNameAlias => "[c]";

        /// <summary>
        /// The [c] alias must match tableNameAlias; the surrounding spaces let the list be spliced
        /// into select text.
        /// </summary>
        protected override string standardColumns => " [c].[id], [c].[name], [c].[value], [c].[modSyncState], [c].[serverChangeDate], [c].[syncAllowed] ";

        /// <summary>
        /// False, consistent with the column list, which has no isDeleted.
        /// </summary>
        protected override bool isSoftDelete => false;

        #endregion
    }
}
