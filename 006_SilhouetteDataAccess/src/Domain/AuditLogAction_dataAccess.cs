/*
 * Reads and writes rows of the AuditLogAction table, which holds a description, action and central
 * dates, device, client, unit, staff user and object references, and a rolled-back flag. insert
 * and update share one pattern: they stamp serverChangeDate from the injected clock, bind each row
 * field as a typed parameter, and run the command through DoQuery inside a using block that
 * disposes it. ReadRows is the reverse path and turns each reader record into an
 * AuditLogAction_rowdata. The overridden table name, alias and column list feed the base class.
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
    /// This dataAccess object is for the AuditLogAction table.
    /// </summary>
    internal abstract class AuditLogAction_dataAccess : DataAccessBase<AuditLogAction_rowdata> {
        /// <summary>
        /// When no clock is given the system clock is used; a supplied clock controls the
        /// serverChangeDate that insert and update stamp.
        /// </summary>
        public AuditLogAction_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }

        private readonly IClock clock;

        /// <summary>
        /// Insert a row into AuditLogAction table.
        /// </summary>
        public void insert(AuditLogAction_rowdata row) {
            // The truncated instant is stored on the row before binding, so the caller's object
            // and the inserted record carry the same serverChangeDate.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Twelve columns are written, and modSyncState is not one of them, so insert never
            // sets the sync state; update is the only method here that writes it.
            var sql = "insert [AuditLogAction] (id, [description], [serverChangeDate], [actionDate], [centralDate], [deviceFk], [clientIp], [objectId], [unitFk], [staffUserFk], [clientId], [rolledBack]) values(@id, @description, @serverChangeDate, @actionDate, @centralDate, @deviceFk, @clientIp, @objectId, @unitFk, @staffUserFk, @clientId, @rolledBack)";
            using (IDbCommand cmd = GetCommand(sql)) {
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// actionDate and centralDate are passed as they are on the row; only
				// serverChangeDate is set by this class.
				cmd.AddParameterWithValue("@actionDate", DbType.DateTime, nullForNothing(row.actionDate));
				cmd.AddParameterWithValue("@centralDate", DbType.DateTime, nullForNothing(row.centralDate));
				cmd.AddParameterWithValue("@deviceFk", DbType.Guid, nullForNothing(row.deviceFk));
				cmd.AddParameterWithValue("@clientIp", DbType.String, nullForNothing(row.clientIp));
				cmd.AddParameterWithValue("@objectId", DbType.Guid, nullForNothing(row.objectId));
				cmd.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
				cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				cmd.AddParameterWithValue("@clientId", DbType.String, nullForNothing(row.clientId));
				cmd.AddParameterWithValue("@rolledBack", DbType.Boolean, nullForNothing(row.rolledBack));

                DoQuery(cmd);
            }
        }
    
        /// <summary>
        /// Update a row from AuditLogAction table.
        /// </summary>
        public void update(AuditLogAction_rowdata row) {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Every column except id is overwritten from the row, so the row should be fully
            // loaded before calling update, or unset fields replace the stored values.
            var sql = "update [AuditLogAction] set [description] = @description, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [actionDate] = @actionDate, [centralDate] = @centralDate, [deviceFk] = @deviceFk, [clientIp] = @clientIp, [objectId] = @objectId, [unitFk] = @unitFk, [staffUserFk] = @staffUserFk, [clientId] = @clientId, [rolledBack] = @rolledBack " +
				" where id = @id" ;

            using(IDbCommand cmd = GetCommand(sql) ) {
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				// New stays New and every other value is sent as Changed; a row read with any
				// other sync state leaves this update as Changed.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@actionDate", DbType.DateTime, nullForNothing(row.actionDate));
				cmd.AddParameterWithValue("@centralDate", DbType.DateTime, nullForNothing(row.centralDate));
				cmd.AddParameterWithValue("@deviceFk", DbType.Guid, nullForNothing(row.deviceFk));
				cmd.AddParameterWithValue("@clientIp", DbType.String, nullForNothing(row.clientIp));
				cmd.AddParameterWithValue("@objectId", DbType.Guid, nullForNothing(row.objectId));
				cmd.AddParameterWithValue("@unitFk", DbType.Guid, nullForNothing(row.unitFk));
				cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				cmd.AddParameterWithValue("@clientId", DbType.String, nullForNothing(row.clientId));
				cmd.AddParameterWithValue("@rolledBack", DbType.Boolean, nullForNothing(row.rolledBack));

 
                DoQuery(cmd);
            }
        }


        /// <summary>
        /// Ordinals are resolved once per result set rather than per record. A missing column makes
        /// GetOrdinal throw before any row is read.
        /// </summary>
        protected override List<AuditLogAction_rowdata> ReadRows(IDataReader reader) {
            var result = new List<AuditLogAction_rowdata>();
		    var idOrdinal = reader.GetOrdinal("id");
		    var descriptionOrdinal = reader.GetOrdinal("description");
		    var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
		    var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
		    var actionDateOrdinal = reader.GetOrdinal("actionDate");
		    var centralDateOrdinal = reader.GetOrdinal("centralDate");
		    var deviceFkOrdinal = reader.GetOrdinal("deviceFk");
		    var clientIpOrdinal = reader.GetOrdinal("clientIp");
		    var objectIdOrdinal = reader.GetOrdinal("objectId");
		    var unitFkOrdinal = reader.GetOrdinal("unitFk");
		    var staffUserFkOrdinal = reader.GetOrdinal("staffUserFk");
		    var clientIdOrdinal = reader.GetOrdinal("clientId");
		    var rolledBackOrdinal = reader.GetOrdinal("rolledBack");

		    while (reader.Read()) {
				var id = reader.GetGuid(idOrdinal);
				var modSyncState = reader.GetInt32(modSyncStateOrdinal);
                // The stored DateTime is turned into an Instant treated as UTC, which is the
                // reverse of the ToDateTimeUtc call used when writing.
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

                // actionDate and rolledBack are read without a NULL check, so those columns must
                // hold values. The other optional columns become null when the database holds
                // NULL.
                var row = new AuditLogAction_rowdata(id, modSyncState, serverChangeDate) {
                    description = reader.IsDBNull(descriptionOrdinal) ? null : reader.GetString(descriptionOrdinal),
                    actionDate = reader.GetDateTimeUtc(actionDateOrdinal),
                    centralDate = reader.IsDBNull(centralDateOrdinal) ? (DateTime?)null : reader.GetDateTimeUtc(centralDateOrdinal),
                    deviceFk = reader.IsDBNull(deviceFkOrdinal) ? (Guid?)null : reader.GetGuid(deviceFkOrdinal),
                    clientIp = reader.IsDBNull(clientIpOrdinal) ? null : reader.GetString(clientIpOrdinal),
                    objectId = reader.IsDBNull(objectIdOrdinal) ? (Guid?)null : reader.GetGuid(objectIdOrdinal),
                    unitFk = reader.IsDBNull(unitFkOrdinal) ? (Guid?)null : reader.GetGuid(unitFkOrdinal),
                    staffUserFk = reader.IsDBNull(staffUserFkOrdinal) ? (Guid?)null : reader.GetGuid(staffUserFkOrdinal),
                    clientId = reader.IsDBNull(clientIdOrdinal) ? null : reader.GetString(clientIdOrdinal),
                    rolledBack = reader.GetBoolean(rolledBackOrdinal),
                };
                result.Add(row);
            }
            return result;
        }

        protected override string tableName => "[AuditLogAction]";
		protected override string tableNameAlias => "[ala]";
		/// <summary>
		/// These thirteen columns match the names ReadRows resolves; adding a column means changing
		/// this list, ReadRows and both SQL statements together.
		/// </summary>
		protected override string standardColumns => " [ala].[id], [ala].[description], [ala].[modSyncState], [ala].[serverChangeDate], [ala].[actionDate], [ala].[centralDate], [ala].[deviceFk], [ala].[clientIp], [ala].[objectId], [ala].[unitFk], [ala].[staffUserFk], [ala].[clientId], [ala].[rolledBack] ";
		protected override bool isSoftDelete => false;
	}
}
