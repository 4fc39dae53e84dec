/*
 * Reads and writes rows of the Unit table as Unit_rowdata objects on top of DataAccessBase. The
 * query methods build their SQL from the shared tableName, tableNameAlias and standardColumns
 * members plus GetGeneralOrderByString, bind one parameter each, and pass the command to
 * doSelectQuery or doSelectOneQuery, whose rows come from ReadRows. insert and update stamp
 * serverChangeDate from the injected clock before writing, so the row object passed in is changed
 * as a side effect. Every select filters out units whose isDeleted flag is set.
 */
using System.Data;
using System.Collections.Generic;
using System;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Dapper;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class Unit_dataAccess : DataAccessBase<Unit_rowdata>
    {
        private readonly IClock clock;

        /// <summary>
        /// Appended to the end of every select in this class, so results come back sorted by unit
        /// name; the surrounding spaces keep it from running into the SQL before it.
        /// </summary>
        protected override string GetGeneralOrderByString()
        {
            return " order by name ";
        }

        public Unit SelectByName(string unitName)
        {
            var sql = GetStandardSelect(false, "name = @unitName ") + GetGeneralOrderByString();
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@unitName", DbType.String, unitName);
                // The single row from doSelectOneQuery goes through Unit.Load, so this method
                // returns a Unit rather than a Unit_rowdata.
                return Unit.Load(doSelectOneQuery(comm));
            }
        }

        public List<Unit_rowdata> SelectVisibleToClinicalUser(Guid staffUserId)
        {
            // Which units are visible is decided by the SQL function dbo.fn_getUnitsVisibleToUser;
            // the inner join keeps only units whose id it returns, and the isDeleted = 0 test in
            // the join condition drops soft-deleted units just as a WHERE clause would.
            string sql =
             $@"SELECT {standardColumns} FROM {tableName} {tableNameAlias} INNER JOIN dbo.fn_getUnitsVisibleToUser(@staffUserId) visibleUnits on {tableNameAlias}.id = visibleUnits.id AND {tableNameAlias}.isDeleted = 0 {GetGeneralOrderByString()}";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@staffUserId", DbType.Guid, staffUserId);
                return doSelectQuery(comm);
            }
        }
        
        public List<Unit_rowdata> SelectAllVisibleToAccessGroup(Guid accessGroupId)
        {
            // A unit qualifies when either side of the parenthesised OR holds: a live
            // AccessGroupUnit row links it to the group, or the group itself is live with
            // canAccessAllUnits = 1. For example, such a group with no link rows returns every
            // non-deleted unit, while if that group is deleted only its live links count. The
            // parentheses make the unit's own isDeleted test apply to both sides.
            string sql =
                $@"SELECT {standardColumns} FROM {tableName} {tableNameAlias}
          WHERE ({tableNameAlias}.id IN (SELECT scau.unitFk FROM AccessGroupUnit scau WHERE scau.accessGroupFk = @accessGroupId AND scau.isDeleted = 0)
          OR EXISTS (SELECT ID FROM AccessGroup WHERE id = @accessGroupId AND canAccessAllUnits = 1 AND isDeleted = 0))
          AND {tableNameAlias}.isDeleted = 0
          {GetGeneralOrderByString()}";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@accessGroupId", DbType.Guid, accessGroupId);
                return doSelectQuery(comm);
            }
        }

        public List<Unit_rowdata> SelectAllRelatedToClinicalExport(Guid clinicalExportId)
        {
            // Units are matched through live ClinicalExportUnit rows for the given export. Because
            // this is a join, not IN, a unit with two live link rows to the same export is
            // returned twice.
            string sql =
                "SELECT " + standardColumns + @"
                   FROM " + tableName + @" " + tableNameAlias + @"
                   INNER JOIN ClinicalExportUnit ceu ON " + tableNameAlias + @".id = ceu.unitFk
                                                      AND ceu.clinicalExportFk = @clinicalExportId
                                                      AND ceu.isDeleted = 0
                   WHERE ceu.clinicalExportFk = @clinicalExportId
                         AND " + tableNameAlias + @".isDeleted = 0
                   " + GetGeneralOrderByString();
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@clinicalExportId", DbType.Guid, clinicalExportId);
                return doSelectQuery(comm);
            }
        }
        
         public List<Unit_rowdata> SelectAllRelatedToDataArchive(Guid dataArchiveId)
        {
            // Same shape as the clinical export query but over DataArchiveUnit; the archive filter
            // in the inner join condition alone restricts results to that archive.
            string sql =
                "SELECT " + standardColumns + @"
                   FROM " + tableName + @" " + tableNameAlias + @"
                   INNER JOIN DataArchiveUnit dau ON " + tableNameAlias + @".id = dau.unitFk
                                                      AND dau.dataArchiveFk = @dataArchiveId
                                                      AND dau.isDeleted = 0
                   WHERE " + tableNameAlias + @".isDeleted = 0
                   " + GetGeneralOrderByString();
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@dataArchiveId", DbType.Guid, dataArchiveId);
                return doSelectQuery(comm);
            }
        }

        /// <summary>
        /// When no clock is passed, SystemClock.Instance is used; passing a fixed IClock makes the
        /// serverChangeDate written by insert and update predictable.
        /// </summary>
        public Unit_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(Unit_rowdata row)
        {
            // The stamp is written onto the caller's row before the SQL runs, so afterwards the
            // row holds the same serverChangeDate that was sent to the database.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            string sql = @"insert [Unit] (id, [name], [serverChangeDate], [isDeleted], [address], [showOrders]) values(@id, @name, @serverChangeDate, @isDeleted, @address, @showOrders)";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@id", DbType.Guid, row.id);
                comm.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
                // Sent as a UTC DateTime; ReadRows turns it back into an Instant with
                // DateHelper.ToInstantFromUtc.
                comm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                comm.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                comm.AddParameterWithValue("@address", DbType.String, nullForNothing(row.address));
                comm.AddParameterWithValue("@showOrders", DbType.Boolean, nullForNothing(row.showOrders));
                DoQuery(comm);
            }
        }
        
        
        public void update(Unit_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Every listed column is overwritten from the row, so the row must carry current
            // values for all fields, not only the one being changed.
            string sql = @"update [Unit] set [name] = @name, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [address] = @address, [showOrders] = @showOrders  where id = @id";
            using (var comm = GetCommand(sql))
            {
                comm.AddParameterWithValue("@id", DbType.Guid, row.id);
                comm.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
                // modSyncState is narrowed to two values: a row carrying 2 keeps 2, and any other
                // value, such as 0 or 3, is written as 1.
                comm.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                comm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                comm.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                comm.AddParameterWithValue("@address", DbType.String, nullForNothing(row.address));
                comm.AddParameterWithValue("@showOrders", DbType.Boolean, nullForNothing(row.showOrders));
                DoQuery(comm);
            }
        }

        protected override List<Unit_rowdata> ReadRows(IDataReader reader)
        {
            var ret = new List<Unit_rowdata>();
            // Ordinals are looked up once, before the loop; GetOrdinal throws when a name is
            // missing, so any select feeding this method must return all seven columns, as
            // standardColumns does.
            var idOrdinal = reader.GetOrdinal("id");
            var nameOrdinal = reader.GetOrdinal("name");
            var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
            var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
            var addressOrdinal = reader.GetOrdinal("address");
            var showOrdersOrdinal = reader.GetOrdinal("showOrders");

            List<Tuple<string, int>> columnsNotRead = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                Guid id = reader.GetGuid(idOrdinal);
                var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));
                var isDeleted = reader.GetBoolean(isDeletedOrdinal);

                Unit_rowdata row = new Unit_rowdata(id, modSyncState, serverChangeDate);
                // name
                if (reader.IsDBNull(nameOrdinal))
                    row.name = null;
                else
                    row.name = reader.GetString(nameOrdinal);
                // isDeleted and showOrders are read with no DBNull check, so those columns are
                // expected to hold a value on every row; only name and address may be null.
                row.isDeleted = reader.GetBoolean(isDeletedOrdinal);
                // address
                if (reader.IsDBNull(addressOrdinal))
                    row.address = null;
                else
                    row.address = reader.GetString(addressOrdinal);
                row.showOrders = reader.GetBoolean(showOrdersOrdinal);

                ret.Add(row);
            }

            return ret;
        }
        
        protected override string tableName => "[Unit]";
        protected override string tableNameAlias => "[u]";
        /// <summary>
        /// Every column carries the [u] prefix, which has to match tableNameAlias because the
        /// hand-written queries splice both into the same statement.
        /// </summary>
        protected override string standardColumns => " [u].[id], [u].[name], [u].[modSyncState], [u].[serverChangeDate], [u].[isDeleted], [u].[address], [u].[showOrders] ";
        protected override bool isSoftDelete => true;
    }
}
