/*
 * Maps rows of the FiducialType table to FiducialType_rowdata objects and back, on top of
 * DataAccessBase. insert and update first stamp the row with the clock's current instant, then
 * build a parameterised command and pass it to DoQuery, so the caller's row object carries the new
 * serverChangeDate afterwards. ReadRows resolves every column ordinal once and builds one row
 * object per reader record. It fills IsUsed only when the result set contains such a column. The
 * property overrides at the end give the base class the table name, the [ft] alias and the column
 * list that goes with that alias.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Extensions;
using System.Linq;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Abstract, so it is used through a derived class; the generic argument ties the base class's
    /// query helpers to FiducialType_rowdata.
    /// </summary>
    internal abstract class FiducialType_dataAccess : DataAccessBase<FiducialType_rowdata>
    {
        private readonly IClock clock;
        /// <summary>
        /// With no clock given, SystemClock.Instance is used; passing an IClock makes every insert
        /// and update stamp that clock's instant instead of the real time.
        /// </summary>
        public FiducialType_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        /// <summary>
        /// Writes a new row; modSyncState is not in the column list, so its stored value is left to
        /// the table rather than taken from the row.
        /// </summary>
        public void insert(FiducialType_rowdata row)
        {
            // Use NodaTime, truncate to centiseconds to match SqlServer precision (3.33ms = 4dp)
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            // Every @name in this text needs a matching parameter added below.
            string sql = "insert [FiducialType] (id, [brand], [supplierDescription], [diameter], [serverChangeDate], [isDeleted], [shortName], [purchasingDetails], [enabled], [isSystemDefault]) values(@id, @brand, @supplierDescription, @diameter, @serverChangeDate, @isDeleted, @shortName, @purchasingDetails, @enabled, @isSystemDefault)";
            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@brand", DbType.String, this.nullForNothing(row.brand));
                cmd.AddParameterWithValue("@supplierDescription", DbType.String, this.nullForNothing(row.supplierDescription));
                cmd.AddParameterWithValue("@diameter", DbType.Decimal, this.nullForNothing(row.diameter));
                // serverChangeDate is sent as a UTC DateTime, and ReadRows converts it back with
                // DateHelper.ToInstantFromUtc, so both sides assume the column holds UTC.
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, this.nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@shortName", DbType.String, this.nullForNothing(row.shortName));
                cmd.AddParameterWithValue("@purchasingDetails", DbType.String, this.nullForNothing(row.purchasingDetails));
                cmd.AddParameterWithValue("@enabled", DbType.Boolean, this.nullForNothing(row.enabled));
                cmd.AddParameterWithValue("@isSystemDefault", DbType.Boolean, this.nullForNothing(row.isSystemDefault));
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Rewrites every data column of the row matched by id, along with a fresh
        /// serverChangeDate.
        /// </summary>
        public void update(FiducialType_rowdata row)
        {
            // Use NodaTime, truncate to centiseconds to match SqlServer precision (3.33ms = 4dp)
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            string sql = "update [FiducialType] set [brand] = @brand, [supplierDescription] = @supplierDescription, [diameter] = @diameter, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [shortName] = @shortName, [purchasingDetails] = @purchasingDetails, [enabled] = @enabled, [isSystemDefault] = @isSystemDefault " +
                            " where id = @id";
            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@brand", DbType.String, this.nullForNothing(row.brand));
                cmd.AddParameterWithValue("@supplierDescription", DbType.String, this.nullForNothing(row.supplierDescription));
                cmd.AddParameterWithValue("@diameter", DbType.Decimal, this.nullForNothing(row.diameter));
                // Only the value 2 is kept; any other modSyncState, say 0 or 3, is written as 1.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, this.nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@shortName", DbType.String, this.nullForNothing(row.shortName));
                cmd.AddParameterWithValue("@purchasingDetails", DbType.String, this.nullForNothing(row.purchasingDetails));
                cmd.AddParameterWithValue("@enabled", DbType.Boolean, this.nullForNothing(row.enabled));
                cmd.AddParameterWithValue("@isSystemDefault", DbType.Boolean, this.nullForNothing(row.isSystemDefault));
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Ordinals are looked up once, before the loop, so each record is read by index;
        /// GetOrdinal throws if a name is absent, so every result set passed here must carry all of
        /// these columns.
        /// </summary>
        protected override List<FiducialType_rowdata> ReadRows(IDataReader reader)
        {
            List<FiducialType_rowdata> list = new List<FiducialType_rowdata>();
            int orident = reader.GetOrdinal("id");
            int oribrand = reader.GetOrdinal("brand");
            int orisupplierDescription = reader.GetOrdinal("supplierDescription");
            int oridiameter = reader.GetOrdinal("diameter");
            int oriIsDeleted = reader.GetOrdinal("isDeleted");
            int oriModSyncState = reader.GetOrdinal("modSyncState");
            int orishortName = reader.GetOrdinal("shortName");
            int oripurchasingDetails = reader.GetOrdinal("purchasingDetails");
            int orienabled = reader.GetOrdinal("enabled");
            int orisystemDefault = reader.GetOrdinal("isSystemDefault");
            int oriserverChangeDate = reader.GetOrdinal("serverChangeDate");

            List<Tuple<string, int>> ordinalList = new List<Tuple<string, int>>();
            // Collects optional columns; the list stays empty when the result set has none of
            // them.
            ReadRowOrdinals(reader, ordinalList);

            while (reader.Read())
            {
                var cid = reader.GetGuid(orident);
                var modSyncState = reader.GetInt32(oriModSyncState);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(oriserverChangeDate));
                bool isDeleted = reader.GetBoolean(oriIsDeleted);

                // id, modSyncState and serverChangeDate go to the constructor, so they are read
                // before the rest of the row.
                FiducialType_rowdata row = new FiducialType_rowdata(cid, modSyncState, serverChangeDate);

                row.brand = reader.GetString(oribrand);
                // supplierDescription and purchasingDetails are checked for DBNull and become
                // null; the other columns are read directly.
                if (reader.IsDBNull(orisupplierDescription))
                    row.supplierDescription = null;
                else
                    row.supplierDescription = reader.GetString(orisupplierDescription);
                row.diameter = reader.GetDecimal(oridiameter);
                row.isDeleted = reader.GetBoolean(oriIsDeleted);
                row.shortName = reader.GetString(orishortName);
                if (reader.IsDBNull(oripurchasingDetails))
                    row.purchasingDetails = null;
                else
                    row.purchasingDetails = reader.GetString(oripurchasingDetails);
                row.enabled = reader.GetBoolean(orienabled);
                row.isSystemDefault = reader.GetBoolean(orisystemDefault);
                ReadAdditionalProperties(reader, row, ordinalList);

                list.Add(row);
            }
            return list;
        }

        /// <summary>
        /// Records the ordinal of IsUsed only when the reader has that column, so both a plain
        /// select and a select with an extra IsUsed column can go through ReadRows.
        /// </summary>
        private void ReadRowOrdinals(IDataReader reader, List<Tuple<string, int>> ordinalList)
        {
            if (reader.HasColumn("IsUsed"))
            {
                ordinalList.Add(new Tuple<string, int>("IsUsed", reader.GetOrdinal("IsUsed")));
            }
        }

        private void ReadAdditionalProperties(IDataReader reader, FiducialType_rowdata row, List<Tuple<string, int>> ordinalList)
        {
            // The name is matched ignoring case; ?.Item2 yields a null int? when no entry was
            // recorded, and IsUsed is then left untouched.
            var isUsedOrdinal = ordinalList.FirstOrDefault(item => item.Item1.Equals("IsUsed", StringComparison.OrdinalIgnoreCase))?.Item2;
            if (isUsedOrdinal != null)
                row.IsUsed = (bool)reader[isUsedOrdinal.Value];

        }


        protected override string tableName
        {
            get { return "[FiducialType]"; }
        }

        protected override string tableNameAlias
        {
            get { return "[ft]"; }
        }

        protected override string standardColumns
        {
            get
            {
                // Each column is qualified with [ft], the same alias tableNameAlias returns, and
                // the leading and trailing spaces keep this text apart from the SQL it is joined
                // to.
                return " [ft].[id], [ft].[brand], [ft].[supplierDescription], [ft].[diameter], [ft].[modSyncState], [ft].[serverChangeDate], [ft].[isDeleted], [ft].[shortName], [ft].[purchasingDetails], [ft].[enabled], [ft].[isSystemDefault] ";
            }
        }

        protected override bool isSoftDelete
        {
            // true here, matching the isDeleted column that insert and update write.
            get { return true; }
        }
    }
}
