/*
 * Maps AuditLog rows to and from AuditLog_rowdata through the DataAccessBase framework. insert and
 * update build parameterised SQL from a row, and ReadRows turns a result set back into row
 * objects. Both write paths first set serverChangeDate on the passed row from the injected clock,
 * so the caller's object holds the same instant that is stored. That instant is written with
 * ToDateTimeUtc and read back with ToInstantFromUtc. Two lookup methods join AuditLog to
 * AuditLogControl on auditLogControlFK to count or fetch the entries for one object id and
 * property name, and the class reports itself to the base as not soft-deleting.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using log4net;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class AuditLog_dataAccess: DataAccessBase<AuditLog_rowdata>
	{
        /// <summary>
        /// Source of the serverChangeDate stamps. The constructor falls back to
        /// SystemClock.Instance, so a caller can pass its own IClock to make stamped times
        /// predictable.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// Ordering string handed to the base class: changedDate descending, so the newest change
        /// comes first.
        /// </summary>
        protected override string GetGeneralOrderByString() {
            return " order by changedDate desc ";
        }

        /// <summary>
        /// Counts audit entries whose objectId matches and whose control row carries the given
        /// objectProperty. The inner join leaves out entries with no matching AuditLogControl row.
        /// The (int) cast unboxes the scalar, so it works only while the count comes back as a
        /// boxed Int32.
        /// </summary>
        public int CountForObjectPropertyObjectId(Guid objectId, string objectProperty) {
            const string sql = @"select count(al.id) from AuditLog al, AuditLogControl alc
                      where al.auditLogControlFK = alc.id
                      and al.objectId = @OBJECTID and alc.objectProperty = @OBJECT_PROPERTY ";

            using (var command = GetCommand(sql)) {
                command.AddParameterWithValue( "@OBJECTID", DbType.Guid, objectId);
                command.AddParameterWithValue( "@OBJECT_PROPERTY", DbType.String, objectProperty);

                return (int)DoScalarQuery(command);
            }
        }
        /// <summary>
        /// Uses the same filter as CountForObjectPropertyObjectId but returns the rows. The SQL has
        /// no order by clause, so the list comes back in whatever order the database yields. al.*
        /// supplies every column that ReadRows looks up by name.
        /// </summary>
        public List<AuditLog_rowdata> SelectForObjectPropertyObjectId(Guid objectId, string objectProperty) {
            const string sql = @"select al.* from AuditLog al, AuditLogControl alc
                      where al.auditLogControlFK = alc.id
                      and al.objectId = @OBJECTID and alc.objectProperty = @OBJECT_PROPERTY ";

            using (var command = GetCommand(sql)) {
                command.AddParameterWithValue( "@OBJECTID", DbType.Guid, objectId);
                command.AddParameterWithValue( "@OBJECT_PROPERTY", DbType.String, objectProperty);

                return doSelectQuery(command);
            }
        }


        /// <summary>
        /// clock is optional, and null selects SystemClock.Instance.
        /// </summary>
        public AuditLog_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }

		public void insert(AuditLog_rowdata row)
		{
            // The stamp is stored on the caller's row before the SQL runs, so the row keeps the
            // new value even if DoQuery then fails.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // id comes from the row rather than being generated here. modSyncState is not in the
            // column list, so a new row gets whatever value the table supplies for it.
            const string sql = "insert [AuditLog] (id, [auditLogControlFK], [objectId], [oldValue], [newValue], [newValueObjectId], [staffUserFk], [changedDate], [serverChangeDate], [auditLogActionFk], [clientId]) values(@id, @auditLogControlFK, @objectId, @oldValue, @newValue, @newValueObjectId, @staffUserFk, @changedDate, @serverChangeDate, @auditLogActionFk, @clientId)";

			using( var command = GetCommand(sql) )
			{
				command.AddParameterWithValue( "@id", DbType.Guid, row.id );
				command.AddParameterWithValue( "@auditLogControlFK", DbType.Guid, nullForNothing( row.auditLogControlFK ) );
				command.AddParameterWithValue( "@objectId", DbType.Guid, nullForNothing( row.objectId ) );
				command.AddParameterWithValue( "@oldValue", DbType.String, nullForNothing( row.oldValue ) );
				command.AddParameterWithValue( "@newValue", DbType.String, nullForNothing( row.newValue ) );
				command.AddParameterWithValue( "@newValueObjectId", DbType.Guid, nullForNothing( row.newValueObjectId ) );
				command.AddParameterWithValue( "@staffUserFk", DbType.Guid, nullForNothing( row.staffUserFk ) );
				command.AddParameterWithValue( "@changedDate", DbType.DateTime, nullForNothing( row.changedDate ) );
				// serverChangeDate skips nullForNothing because it was set just above.
				command.AddParameterWithValue( "@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc() );
				command.AddParameterWithValue( "@auditLogActionFk", DbType.Guid, nullForNothing( row.auditLogActionFk ) );
				command.AddParameterWithValue( "@clientId", DbType.String, nullForNothing( row.clientId ) );
				DoQuery(command);
			}
		}

		public void update(AuditLog_rowdata row)
		{
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Matches on id alone and overwrites every other column from the row. If no row has
            // that id, the statement changes nothing, and this method does not look at what
            // DoQuery returns.
            const string sql = "update [AuditLog] set [auditLogControlFK] = @auditLogControlFK, [objectId] = @objectId, [oldValue] = @oldValue, [newValue] = @newValue, [newValueObjectId] = @newValueObjectId, [staffUserFk] = @staffUserFk, [changedDate] = @changedDate, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [auditLogActionFk] = @auditLogActionFk, [clientId] = @clientId  where id = @id";

			using( var command = GetCommand(sql) )
			{
				command.AddParameterWithValue( "@id", DbType.Guid, row.id );
				command.AddParameterWithValue( "@auditLogControlFK", DbType.Guid, nullForNothing( row.auditLogControlFK ) );
				command.AddParameterWithValue( "@objectId", DbType.Guid, nullForNothing( row.objectId ) );
				command.AddParameterWithValue( "@oldValue", DbType.String, nullForNothing( row.oldValue ) );
				command.AddParameterWithValue( "@newValue", DbType.String, nullForNothing( row.newValue ) );
				command.AddParameterWithValue( "@newValueObjectId", DbType.Guid, nullForNothing( row.newValueObjectId ) );
				command.AddParameterWithValue( "@staffUserFk", DbType.Guid, nullForNothing( row.staffUserFk ) );
				command.AddParameterWithValue( "@changedDate", DbType.DateTime, nullForNothing( row.changedDate ) );
				// If row.modSyncState equals (int)ModSyncState.New, New is written. Any other
				// value, for example a row already marked Changed, is written as Changed.
				command.AddParameterWithValue( "@modSyncState", DbType.Int32, (int)(row.modSyncState == (int) ModSyncState.New ? ModSyncState.New : ModSyncState.Changed) );
				command.AddParameterWithValue( "@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc() );
				command.AddParameterWithValue( "@auditLogActionFk", DbType.Guid, nullForNothing( row.auditLogActionFk ) );
				command.AddParameterWithValue( "@clientId", DbType.String, nullForNothing( row.clientId ) );
				DoQuery(command);
			}
		}

        protected override List<AuditLog_rowdata> ReadRows(IDataReader reader) {
            var ret = new List<AuditLog_rowdata>();

            // Ordinals are looked up once, before the loop. GetOrdinal throws if the result set
            // lacks any of these twelve columns, so every query fed to this method must return
            // them all.
            int Ordinal_id = reader.GetOrdinal("id");
            int Ordinal_auditLogControlFK = reader.GetOrdinal("auditLogControlFK");
            int Ordinal_objectId = reader.GetOrdinal("objectId");
            int Ordinal_oldValue = reader.GetOrdinal("oldValue");
            int Ordinal_newValue = reader.GetOrdinal("newValue");
            int Ordinal_newValueObjectId = reader.GetOrdinal("newValueObjectId");
            int Ordinal_staffUserFk = reader.GetOrdinal("staffUserFk");
            int Ordinal_changedDate = reader.GetOrdinal("changedDate");
            int Ordinal_modSyncState = reader.GetOrdinal("modSyncState");
            int Ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int Ordinal_auditLogActionFk = reader.GetOrdinal("auditLogActionFk");
            int Ordinal_clientId = reader.GetOrdinal("clientId");

            var subtypeFieldNameAndOrdinal = new List<Tuple<string, int>>();

            while ( reader.Read() )
            {
                // id, modSyncState and serverChangeDate go to the constructor. serverChangeDate is
                // taken as UTC, the inverse of the ToDateTimeUtc conversion used on the write
                // side.
                var id = reader.GetGuid(Ordinal_id);
                int modSyncState = reader.GetInt32(Ordinal_modSyncState);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(Ordinal_serverChangeDate));
                var row = new AuditLog_rowdata(id, modSyncState, serverChangeDate);
                // auditLogControlFK, objectId and changedDate are read without an IsDBNull check,
                // so these columns must hold values. The nullable fields below map a database NULL
                // to null.
                row.auditLogControlFK = reader.GetGuid(Ordinal_auditLogControlFK);
                row.objectId = reader.GetGuid(Ordinal_objectId);
                if(reader.IsDBNull(Ordinal_oldValue)) {
                    row.oldValue = null;
                } else {
                    row.oldValue = reader.GetString(Ordinal_oldValue);
                }
                if(reader.IsDBNull(Ordinal_newValue)) {
                    row.newValue = null;
                } else {
                    row.newValue = reader.GetString(Ordinal_newValue);
                }
                if(reader.IsDBNull(Ordinal_newValueObjectId)) {
                    row.newValueObjectId = null;
                } else {
                    row.newValueObjectId = reader.GetGuid(Ordinal_newValueObjectId);
                }
                if(reader.IsDBNull(Ordinal_staffUserFk)) {
                    row.staffUserFk = null;
                } else {
                    row.staffUserFk = reader.GetGuid(Ordinal_staffUserFk);
                }
                row.changedDate = reader.GetDateTimeUtc(Ordinal_changedDate);
                if(reader.IsDBNull(Ordinal_auditLogActionFk)) {
                    row.auditLogActionFk = null;
                } else {
                    row.auditLogActionFk = reader.GetGuid(Ordinal_auditLogActionFk);
                }
                if(reader.IsDBNull(Ordinal_clientId)) {
                    row.clientId = null;
                } else {
                    row.clientId = reader.GetString(Ordinal_clientId);
                }
                
                
                ret.Add(row);
            }

            return ret;
        }

        protected override string tableName => "[AuditLog]";

        protected override string tableNameAlias => "[al]";
        /// <summary>
        /// Each column is prefixed with the [al] alias from tableNameAlias. The list names the same
        /// twelve columns ReadRows requires, so the two must change together.
        /// </summary>
        protected override string standardColumns => @" [al].[id], [al].[auditLogControlFK], [al].[objectId], [al].[oldValue], [al].[newValue], [al].[newValueObjectId], [al].[staffUserFk], [al].[changedDate], [al].[modSyncState], [al].[serverChangeDate], [al].[auditLogActionFk], [al].[clientId] ";
        protected override bool isSoftDelete => false;
    }
}
