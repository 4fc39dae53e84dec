/*
 * Maps rows of the AuditLogActionType table to AuditLogActionType_rowdata objects and back, on top
 * of DataAccessBase. insert and update each stamp the row with a server change instant from the
 * clock, bind the row's fields as typed parameters, and run the statement through DoQuery inside a
 * using block that disposes the command. ReadRows turns a data reader into a list of rows. The
 * overridden table name, alias and column list feed the base class.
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
    /// This dataAccess object is for the AuditLogActionType table.
    /// </summary>
    internal abstract class AuditLogActionType_dataAccess : DataAccessBase<AuditLogActionType_rowdata> {
        /// <summary>
        /// When no clock is passed the system clock is used; passing one fixes the instant that
        /// insert and update stamp on rows.
        /// </summary>
        public AuditLogActionType_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }

        private readonly IClock clock;

        /// <summary>
        /// Insert a row into AuditLogActionType table.
        /// </summary>
        public void insert(AuditLogActionType_rowdata row) {
            // The truncated instant is written back to the row first, so after the call the
            // caller's row holds the same serverChangeDate that is sent to the database.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // modSyncState is not in the column list, so on insert its value comes from the table
            // definition rather than from the row.
            var sql = "insert [AuditLogActionType] (id, [action], [auditLogActionFk], [child], [objectId], [serverChangeDate]) values(@id, @action, @auditLogActionFk, @child, @objectId, @serverChangeDate)";
            using (IDbCommand cmd = GetCommand(sql)) {
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@action", DbType.Int32, nullForNothing(row.action));
				cmd.AddParameterWithValue("@auditLogActionFk", DbType.Guid, nullForNothing(row.auditLogActionFk));
				cmd.AddParameterWithValue("@child", DbType.Boolean, nullForNothing(row.child));
				cmd.AddParameterWithValue("@objectId", DbType.Guid, nullForNothing(row.objectId));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

                DoQuery(cmd);
            }
        }
    
        /// <summary>
        /// Update a row from AuditLogActionType table.
        /// </summary>
        public void update(AuditLogActionType_rowdata row) {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var sql = "update [AuditLogActionType] set [action] = @action, [auditLogActionFk] = @auditLogActionFk, [child] = @child, [objectId] = @objectId, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate " +
				" where id = @id" ;

            using(IDbCommand cmd = GetCommand(sql) ) {
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@action", DbType.Int32, nullForNothing(row.action));
				cmd.AddParameterWithValue("@auditLogActionFk", DbType.Guid, nullForNothing(row.auditLogActionFk));
				cmd.AddParameterWithValue("@child", DbType.Boolean, nullForNothing(row.child));
				cmd.AddParameterWithValue("@objectId", DbType.Guid, nullForNothing(row.objectId));
				// Any stored state other than New is written as Changed, and a row that is still
				// New keeps New; a row read with any other sync state therefore leaves this update
				// marked Changed.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

 
                DoQuery(cmd);
            }
        }


        /// <summary>
        /// Column ordinals are looked up once before the loop and reused for each record.
        /// GetOrdinal throws if the result set lacks one of these names, so the select must return
        /// every column named in standardColumns.
        /// </summary>
        protected override List<AuditLogActionType_rowdata> ReadRows(IDataReader reader) {
            var result = new List<AuditLogActionType_rowdata>();
		    var idOrdinal = reader.GetOrdinal("id");
		    var actionOrdinal = reader.GetOrdinal("action");
		    var auditLogActionFkOrdinal = reader.GetOrdinal("auditLogActionFk");
		    var childOrdinal = reader.GetOrdinal("child");
		    var objectIdOrdinal = reader.GetOrdinal("objectId");
		    var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
		    var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");

		    while (reader.Read()) {
				var id = reader.GetGuid(idOrdinal);
				var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

                // action, auditLogActionFk and child are read without a NULL check, so those
                // columns must hold values; only objectId is mapped to null.
                var row = new AuditLogActionType_rowdata(id, modSyncState, serverChangeDate) {
                    action = reader.GetInt32(actionOrdinal),
                    auditLogActionFk = reader.GetGuid(auditLogActionFkOrdinal),
                    child = reader.GetBoolean(childOrdinal),
                    objectId = reader.IsDBNull(objectIdOrdinal) ? (Guid?)null : reader.GetGuid(objectIdOrdinal),
                };
                result.Add(row);
            }
            return result;
        }

        protected override string tableName => "[AuditLogActionType]";
		protected override string tableNameAlias => "[alat]";
		/// <summary>
		/// Lists the same seven columns that ReadRows looks up, so a new column has to be added
		/// here, in ReadRows and in the insert and update statements.
		/// </summary>
		protected override string standardColumns => " [alat].[id], [alat].[action], [alat].[auditLogActionFk], [alat].[child], [alat].[objectId], [alat].[modSyncState], [alat].[serverChangeDate] ";
		protected override bool isSoftDelete => false;
	}
}
