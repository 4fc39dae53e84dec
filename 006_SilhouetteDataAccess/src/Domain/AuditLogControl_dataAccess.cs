/*
 * Reads and writes the AuditLogControl table, whose rows pair an objectType and objectProperty
 * with a displayType and displayProperty. Select returns the rows for one objectType through the
 * base class's standard select, and GetGeneralOrderByString supplies an ordering by displayType,
 * then displayProperty. insert and update stamp serverChangeDate from the clock and write all four
 * text columns. ReadRows turns reader records back into AuditLogControl_rowdata objects.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Extensions;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using Dapper;
using NodaTime;

namespace Silhouette.DataAccess.Domain {
    /// <summary>
    /// This dataAccess object is for the AuditLogControl table.
    /// </summary>
    internal abstract class AuditLogControl_dataAccess : DataAccessBase<AuditLogControl_rowdata> {

        /// <summary>
        /// objectType is bound as a parameter rather than pasted into the filter text. The command
        /// is disposed when the using block ends, after the list from doSelectQuery is returned.
        /// </summary>
        public List<AuditLogControl_rowdata> Select(string objectType) {
            using (var cmd = GetCommand(GetStandardSelect(true, " objectType = @objectType"))) {
                cmd.AddParameterWithValue("@objectType", DbType.String, objectType);
                return base.doSelectQuery(cmd); 
            }
        } 

        /// <summary>
        /// Sorts by displayType first; rows with the same displayType are then ordered by
        /// displayProperty.
        /// </summary>
        protected override string GetGeneralOrderByString() {
            return " order by displayType, displayProperty " ;
        }

        /// <summary>
        /// Without a clock argument the system clock stamps rows; a supplied clock fixes the
        /// stamped instant.
        /// </summary>
        public AuditLogControl_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }

        private readonly IClock clock;

        /// <summary>
        /// Insert a row into AuditLogControl table.
        /// </summary>
        public void insert(AuditLogControl_rowdata row) {
            // The truncated instant is kept on the row, so the caller's object matches the
            // serverChangeDate written below.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // modSyncState is left out of the column list, so a new row's sync state comes from
            // the table definition, not from the row.
            var sql = "insert [AuditLogControl] (id, [objectType], [objectProperty], [displayType], [displayProperty], [serverChangeDate]) values(@id, @objectType, @objectProperty, @displayType, @displayProperty, @serverChangeDate)";
            using (IDbCommand cmd = GetCommand(sql)) {
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@objectType", DbType.String, nullForNothing(row.objectType));
				cmd.AddParameterWithValue("@objectProperty", DbType.String, nullForNothing(row.objectProperty));
				cmd.AddParameterWithValue("@displayType", DbType.String, nullForNothing(row.displayType));
				cmd.AddParameterWithValue("@displayProperty", DbType.String, nullForNothing(row.displayProperty));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

                DoQuery(cmd);
            }
        }
    
        /// <summary>
        /// Update a row from AuditLogControl table.
        /// </summary>
        public void update(AuditLogControl_rowdata row) {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var sql = "update [AuditLogControl] set [objectType] = @objectType, [objectProperty] = @objectProperty, [displayType] = @displayType, [displayProperty] = @displayProperty, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate " +
				" where id = @id" ;

            using(IDbCommand cmd = GetCommand(sql) ) {
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@objectType", DbType.String, nullForNothing(row.objectType));
				cmd.AddParameterWithValue("@objectProperty", DbType.String, nullForNothing(row.objectProperty));
				cmd.AddParameterWithValue("@displayType", DbType.String, nullForNothing(row.displayType));
				cmd.AddParameterWithValue("@displayProperty", DbType.String, nullForNothing(row.displayProperty));
				// Only New is kept as New; any other sync state is written as Changed.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

 
                DoQuery(cmd);
            }
        }


        /// <summary>
        /// Ordinals are looked up once and reused for every record. A result set missing one of
        /// these columns makes GetOrdinal throw.
        /// </summary>
        protected override List<AuditLogControl_rowdata> ReadRows(IDataReader reader) {
            var result = new List<AuditLogControl_rowdata>();
		    var idOrdinal = reader.GetOrdinal("id");
		    var objectTypeOrdinal = reader.GetOrdinal("objectType");
		    var objectPropertyOrdinal = reader.GetOrdinal("objectProperty");
		    var displayTypeOrdinal = reader.GetOrdinal("displayType");
		    var displayPropertyOrdinal = reader.GetOrdinal("displayProperty");
		    var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
		    var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");

		    while (reader.Read()) {
				var id = reader.GetGuid(idOrdinal);
				var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

                // All four text columns may hold NULL, since insert and update accept null values
                // for them; a NULL is read back as null.
                var row = new AuditLogControl_rowdata(id, modSyncState, serverChangeDate) {
                    objectType = reader.IsDBNull(objectTypeOrdinal) ? null : reader.GetString(objectTypeOrdinal),
                    objectProperty = reader.IsDBNull(objectPropertyOrdinal) ? null : reader.GetString(objectPropertyOrdinal),
                    displayType = reader.IsDBNull(displayTypeOrdinal) ? null : reader.GetString(displayTypeOrdinal),
                    displayProperty = reader.IsDBNull(displayPropertyOrdinal) ? null : reader.GetString(displayPropertyOrdinal),
                };
                result.Add(row);
            }
            return result;
        }

        protected override string tableName => "[AuditLogControl]";
		protected override string tableNameAlias => "[alc]";
		/// <summary>
		/// Matches the seven columns ReadRows reads by name; a column added to the table must be
		/// added here, in ReadRows and in both SQL statements.
		/// </summary>
		protected override string standardColumns => " [alc].[id], [alc].[objectType], [alc].[objectProperty], [alc].[displayType], [alc].[displayProperty], [alc].[modSyncState], [alc].[serverChangeDate] ";
		protected override bool isSoftDelete => false;
	}
}
