/*
 * Maps rows of the PasswordHistory table to PasswordHistory_rowdata objects and back. insert and
 * update stamp serverChangeDate from the injected clock before running parameterised SQL.
 * SelectByUser uses the base class's standard SELECT with an extra condition, and ReadRows builds
 * the result objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    /// <summary> Class that carries out database access on the PasswordHistory table. </summary>
    [SuppressMessage("ReSharper", "UseNameofExpression")]
    internal abstract class PasswordHistory_dataAccess : DataAccessBase<PasswordHistory_rowdata>
    {
        /// <summary>
        /// Clock used to stamp serverChangeDate on insert and update. It is chosen once, in the
        /// constructor.
        /// </summary>
        private readonly IClock clock;

        #region SELECT 

        /// <summary>
        /// Returns every history row for one staff user, most recent lastUsed first, or an empty
        /// list if there are none. No isDeleted filter appears because this table declares no soft
        /// delete.
        /// </summary>
        public List<PasswordHistory_rowdata> SelectByUser(Guid staffUserFk)
        {
            // The ORDER BY is appended after the standard SELECT, which GetStandardSelect builds
            // with the given condition and false as its first argument.
            using (var cmd = GetCommand(GetStandardSelect(false, " staffUserFk = @staffUserFk ") + " ORDER BY lastUsed DESC"))
            {
                cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, staffUserFk);
                return doSelectQuery(cmd);
            }
        }

        #endregion

        #region stored proc

        public PasswordHistory_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            // Falls back to the NodaTime system clock when no clock is passed.
            this.clock = clock ?? SystemClock.Instance;
        }

        #endregion

        #region insert

        public void insert(PasswordHistory_rowdata row)
        {
            // set serverchangedate
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // modSyncState is not inserted; only update writes that column.
            const string query = @"insert [PasswordHistory] (id, [staffUserFk], [password], [lastUsed], [serverChangeDate], [passwordSalt], [passwordVersion]) values(@id, @staffUserFk, @password, @lastUsed, @serverChangeDate, @passwordSalt, @passwordVersion)";
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                cmd.AddParameterWithValue("@password", DbType.Binary, nullForNothing(row.password));
                // lastUsed is passed through nullForNothing, unlike serverChangeDate, which is
                // always converted from the freshly stamped Instant.
                cmd.AddParameterWithValue("@lastUsed", DbType.DateTime, nullForNothing(row.lastUsed));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@passwordSalt", DbType.Binary, nullForNothing(row.passwordSalt));
                cmd.AddParameterWithValue("@passwordVersion", DbType.Int32, nullForNothing(row.passwordVersion));
                DoQuery(cmd);
            }

        }
        #endregion

        #region update

        /// <summary>
        /// Overwrites all columns of the row with row.id, after stamping a new serverChangeDate
        /// onto the passed object.
        /// </summary>
        public void update(PasswordHistory_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            const string query = @"update [PasswordHistory] set [staffUserFk] = @staffUserFk, [password] = @password, [lastUsed] = @lastUsed, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [passwordSalt] = @passwordSalt, [passwordVersion] = @passwordVersion  where id = @id";
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                cmd.AddParameterWithValue("@password", DbType.Binary, nullForNothing(row.password));
                cmd.AddParameterWithValue("@lastUsed", DbType.DateTime, nullForNothing(row.lastUsed));
                // Values other than 2 are stored as 1. For example, 0 becomes 1 and 2 stays 2.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@passwordSalt", DbType.Binary, nullForNothing(row.passwordSalt));
                cmd.AddParameterWithValue("@passwordVersion", DbType.Int32, nullForNothing(row.passwordVersion));
                DoQuery(cmd);
            }

        }
        #endregion

        #region ReadRows

        /// <summary>
        /// Builds one PasswordHistory_rowdata per reader row, looking columns up by name once
        /// before the loop. It returns an empty list for an empty reader.
        /// </summary>
        protected override List<PasswordHistory_rowdata> ReadRows(IDataReader reader)
        {
            var items = new List<PasswordHistory_rowdata>();
            var idColumn = reader.GetOrdinal("id");
            var staffUserFkColumn = reader.GetOrdinal("staffUserFk");
            var passwordColumn = reader.GetOrdinal("password");
            var lastUsedColumn = reader.GetOrdinal("lastUsed");
            var modSyncStateColumn = reader.GetOrdinal("modSyncState");
            var serverChangeDateColumn = reader.GetOrdinal("serverChangeDate");
            var passwordSaltColumn = reader.GetOrdinal("passwordSalt");
            var passwordVersionColumn = reader.GetOrdinal("passwordVersion");
            while (reader.Read())
            {
                var id = reader.GetGuid(idColumn);
                var modSyncState = reader.GetInt32(modSyncStateColumn);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumn));
                var o = new PasswordHistory_rowdata(id, modSyncState, serverChangeDate);
                // staffUserFk, password, lastUsed and passwordVersion are read without an IsDBNull
                // check, so the code treats these columns as always set.
                o.staffUserFk = reader.GetGuid(staffUserFkColumn);
                o.password = getBytes(reader, passwordColumn);
                o.lastUsed = reader.GetDateTimeUtc(lastUsedColumn);
                // passwordSalt is the only column here checked for NULL. A NULL salt yields a null
                // field instead of a byte array.
                if (reader.IsDBNull(passwordSaltColumn))
                {
                    o.passwordSalt = null;
                } else {
                    o.passwordSalt = getBytes(reader, passwordSaltColumn);
                }
                o.passwordVersion = reader.GetInt32(passwordVersionColumn);
                items.Add(o);
            }
            return items;
        }
        #endregion

        #region 

        protected override string tableName => "[PasswordHistory]";
        /// <summary>
        /// The alias must match the [ph] prefix in standardColumns.
        /// </summary>
        protected override string tableNameAlias => "[ph]";

        protected override string standardColumns => " [ph].[id], [ph].[staffUserFk], [ph].[password], [ph].[lastUsed], [ph].[modSyncState], [ph].[serverChangeDate], [ph].[passwordSalt], [ph].[passwordVersion] ";

        /// <summary>
        /// No soft delete for this table, which fits the absence of an isDeleted column in
        /// standardColumns.
        /// </summary>
        protected override bool isSoftDelete => false;
        #endregion
    }
}
