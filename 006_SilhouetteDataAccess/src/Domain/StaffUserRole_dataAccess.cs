/*
 * Reads and writes rows of the StaffUserRole link table, which assigns roles to staff users, and
 * implements IStaffUserRole_dataAccess. The two lookups build their SQL with GetStandardSelect
 * plus a WHERE fragment on the [sur] alias and bind keys by name. insert and update stamp
 * serverChangeDate from the injected clock onto the row, and update also sets modSyncState.
 * ReadRows turns each result row back into a row object by column name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.Shared;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Extensions;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
   
    abstract class StaffUserRole_dataAccess : DataAccessBase<StaffUserRole_rowdata>, IStaffUserRole_dataAccess
    {
        /// <summary>
        /// Supplies the serverChangeDate stamps. The constructor defaults it to the system clock
        /// when none is passed.
        /// </summary>
        private readonly IClock clock;
        public global::System.Collections.Generic.IList<StaffUserRole_rowdata> SelectByUserId(System.Guid userId)
        {
            // Filters only on staffUserFk through the [sur] alias defined below, so the alias and
            // this fragment must change together.
            string commandText = this.GetStandardSelect(
             false,
             this.tableNameAlias + ".staffUserFk = @StaffUserId");
            using (var cmd = this.GetCommand(commandText))
            {
                cmd.AddParameterWithValue("@StaffUserId", DbType.Guid, userId);
                return this.doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Looks up the single link for one role and user pair.
        /// </summary>
        public StaffUserRole_rowdata SelectByRoleAndUser(System.Guid roleId, System.Guid staffUserId)
        {
            string commandText = this.GetStandardSelect(
             false,
             this.tableNameAlias + ".staffUserFk = @StaffUserId AND " + this.tableNameAlias + ".roleFk = @RoleId");
            using (var cmd = this.GetCommand(commandText))
            {
                // Parameters are bound by name, so binding @RoleId before @StaffUserId, the
                // reverse of their order in the SQL, has no effect.
                cmd.AddParameterWithValue("@RoleId", DbType.Guid, roleId);
                cmd.AddParameterWithValue("@StaffUserId", DbType.Guid, staffUserId);
                return this.doSelectOneQuery(cmd);
            }
        }
        public StaffUserRole_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(StaffUserRole_rowdata row)
        {
            // The stamp is truncated and then kept on the row, so the caller's object matches what
            // was stored.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // This insert does not set modSyncState.
            string commandText = "insert [StaffUserRole] (id, [staffUserFk], [roleFk], [serverChangeDate], [isDeleted]) values(@id, @staffUserFk, @roleFk, @serverChangeDate, @isDeleted)";
            using (var cmd = this.GetCommand(commandText))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, base.nullForNothing(row.staffUserFk));
                cmd.AddParameterWithValue("@roleFk", DbType.Guid, base.nullForNothing(row.roleFk));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, base.nullForNothing(row.isDeleted));

                this.DoQuery(cmd);
            }
        }


        public void update(StaffUserRole_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            string commandText = "update [StaffUserRole] set [staffUserFk] = @staffUserFk, [roleFk] = @roleFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
            using (var cmd = this.GetCommand(commandText))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, base.nullForNothing(row.staffUserFk));
                cmd.AddParameterWithValue("@roleFk", DbType.Guid, base.nullForNothing(row.roleFk));
                // A row still New keeps New, and any other value is written as Changed. For
                // example, a row read as Changed, or as any state other than New, is saved as
                // Changed.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, base.nullForNothing(row.isDeleted));

                this.DoQuery(cmd);
            }

        }

        /// <summary>
        /// Ordinals are looked up once before the loop, so the result set must include all six
        /// columns. Each one is read with a typed getter and no null check, so none may be NULL.
        /// </summary>
        protected override System.Collections.Generic.List<StaffUserRole_rowdata> ReadRows(System.Data.IDataReader reader)
        {
            System.Collections.Generic.List<StaffUserRole_rowdata> result = new System.Collections.Generic.List<StaffUserRole_rowdata>();

            int ord_id = reader.GetOrdinal("id");
            int ord_staffUserFk = reader.GetOrdinal("staffUserFk");
            int ord_roleFk = reader.GetOrdinal("roleFk");
            int ord_modSyncState = reader.GetOrdinal("modSyncState");
            int ord_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ord_isDeleted = reader.GetOrdinal("isDeleted");

            while (reader.Read())
            {
                Guid id = reader.GetGuid(ord_id);

                int modSyncState = reader.GetInt32(ord_modSyncState);
                Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ord_serverChangeDate));

                // id, modSyncState and serverChangeDate are passed to the constructor, and
                // staffUserFk, roleFk and isDeleted are assigned afterwards.
                StaffUserRole_rowdata newResult = new StaffUserRole_rowdata(id, modSyncState, serverChangeDate);

                {
                    newResult.staffUserFk = reader.GetGuid(ord_staffUserFk);
                }
                {
                    newResult.roleFk = reader.GetGuid(ord_roleFk);
                }
                {
                    newResult.isDeleted = reader.GetBoolean(ord_isDeleted);
                }


                result.Add(newResult);
            }
            return result;
        }

        protected override string tableName
        {
            get
            {
                return "[StaffUserRole]";
            }
        }

        protected override string tableNameAlias
        {
            // SelectByUserId and SelectByRoleAndUser use this alias in their WHERE fragments, and
            // standardColumns uses it in its [sur] prefixes, so all of them must stay in step.
            get { return "[sur]"; }
        }

        protected override string standardColumns
        {
            get { return " [sur].[id], [sur].[staffUserFk], [sur].[roleFk], [sur].[modSyncState], [sur].[serverChangeDate], [sur].[isDeleted] "; }
        }

        protected override bool isSoftDelete
        {
            get
            {
                return true;
            }
        }
    }
}
