/*
 * Stores file metadata in the CustomFile table, namely a key, etag, file name and MIME type, along
 * with modSyncState, a soft-delete flag and a serverChangeDate set from the injected clock.
 * GetByKey is the one lookup here: it adds a key filter to the base class's standard select and
 * returns the result of doSelectOneQuery. insert and update build parameterised commands from a
 * row object, with update normalising modSyncState and insert leaving it out. ReadRows rebuilds
 * rows from a reader and reads the four text columns as nullable.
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
    /// <summary>Data access class for CustomFile.</summary>
    internal abstract class CustomFile_dataAccess : DataAccessBase<CustomFile_rowdata>
    {
        /// <summary>
        /// Supplies the instant stamped into serverChangeDate by insert and update.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// The filtered select is built by GetStandardSelect from the alias and column list
        /// declared at the bottom of the class, so it returns the same columns ReadRows expects.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public CustomFile_rowdata GetByKey(string key)
        {
            // The column name is bracketed because KEY is a reserved word in T-SQL; the alias
            // prefix ties the filter to the aliased standard select.
            string whereClause = tableNameAlias + ".[key] = @key";
            var finalCommandText = GetStandardSelect(false, whereClause);

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                // The key is bound as a parameter rather than spliced into the text, and is passed
                // without nullForNothing.
                command.AddParameterWithValue("@key", DbType.String, key);
                return doSelectOneQuery(command);
            }
        }

        /// <summary>
        /// A null clock falls back to SystemClock.Instance; passing a fixed IClock makes the
        /// stamped times predictable.
        /// </summary>
        public CustomFile_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) =>
            this.clock = clock ?? SystemClock.Instance;

        #region Standard and Custom Generated Methods

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public void insert(CustomFile_rowdata row)
        {
            // The stamp lands on the caller's row before DoQuery, so the row holds it even if the
            // insert fails; TruncateToCentiseconds is applied first.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            const string finalCommandText =
            @"insert [CustomFile] (id, [key], [etag], [filename], [mimeType], [serverChangeDate], [isDeleted]) values(@id, @key, @etag, @filename, @mimeType, @serverChangeDate, @isDeleted)";

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                // id and serverChangeDate go in directly, while the text columns and isDeleted
                // pass through nullForNothing.
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@key", DbType.String, nullForNothing(row.key));
                command.AddParameterWithValue("@etag", DbType.String, nullForNothing(row.etag));
                command.AddParameterWithValue("@filename", DbType.String, nullForNothing(row.filename));
                command.AddParameterWithValue("@mimeType", DbType.String, nullForNothing(row.mimeType));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(command);
            }
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public void update(CustomFile_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Every non-key column is overwritten from the row, isDeleted included, so updating a
            // row read earlier also carries its deleted state forward; id only selects the row.
            const string finalCommandText =
            @"update [CustomFile] set [key] = @key, [etag] = @etag, [filename] = @filename, [mimeType] = @mimeType, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";

            using (IDbCommand command = GetCommand(finalCommandText))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@key", DbType.String, nullForNothing(row.key));
                command.AddParameterWithValue("@etag", DbType.String, nullForNothing(row.etag));
                command.AddParameterWithValue("@filename", DbType.String, nullForNothing(row.filename));
                command.AddParameterWithValue("@mimeType", DbType.String, nullForNothing(row.mimeType));
                // Any modSyncState other than 2 is written as 1; for example 0 becomes 1 and 2
                // stays 2.
                command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(command);
            }
        }

        /// <summary>
        /// key, etag, filename and mimeType are read as null when the stored value is NULL.
        /// </summary>
        protected override List<CustomFile_rowdata> ReadRows(IDataReader reader)
        {
            List<CustomFile_rowdata> results = new List<CustomFile_rowdata>();

            // Ordinals are looked up once before the loop; a result set missing any of these
            // columns makes GetOrdinal throw.
            int ordinalId = reader.GetOrdinal("id");
            int ordinalKey = reader.GetOrdinal("key");
            int ordinalEtag = reader.GetOrdinal("etag");
            int ordinalFilename = reader.GetOrdinal("filename");
            int ordinalMimeType = reader.GetOrdinal("mimeType");
            int ordinalModSyncState = reader.GetOrdinal("modSyncState");
            int ordinalServerChangeDate = reader.GetOrdinal("serverChangeDate");
            int ordinalIsDeleted = reader.GetOrdinal("isDeleted");

            while (reader.Read())
            {
                Guid newId = reader.GetGuid(ordinalId);
                // modSyncState and isDeleted are read without an IsDBNull check, so both must hold
                // a value in every returned row.
                int modSyncState = reader.GetInt32(ordinalModSyncState);
                Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ordinalServerChangeDate));

                // id, modSyncState and serverChangeDate go through the constructor, and the
                // remaining fields are set in the initializer.
                CustomFile_rowdata newRow = new CustomFile_rowdata(newId, modSyncState, serverChangeDate)
                {
                    key = reader.IsDBNull(ordinalKey) ? null : reader.GetString(ordinalKey),
                    etag = reader.IsDBNull(ordinalEtag) ? null : reader.GetString(ordinalEtag),
                    filename = reader.IsDBNull(ordinalFilename) ? null : reader.GetString(ordinalFilename),
                    mimeType = reader.IsDBNull(ordinalMimeType) ? null : reader.GetString(ordinalMimeType),
                    isDeleted = reader.GetBoolean(ordinalIsDeleted)
                };

                results.Add(newRow);
            }

            return results;
        }

        protected override string tableName => "[CustomFile]";

        protected override string tableNameAlias => "[cf]";

        /// <summary>
        /// Each column carries the [cf] alias from tableNameAlias, which the GetByKey filter also
        /// uses; the padding spaces let the list be spliced into select text.
        /// </summary>
        protected override string standardColumns => " [cf].[id], [cf].[key], [cf].[etag], [cf].[filename], [cf].[mimeType], [cf].[modSyncState], [cf].[serverChangeDate], [cf].[isDeleted] ";

        /// <summary>
        /// True, matching the isDeleted column that insert, update and ReadRows all handle.
        /// </summary>
        protected override bool isSoftDelete => true;

        #endregion
    }
}
