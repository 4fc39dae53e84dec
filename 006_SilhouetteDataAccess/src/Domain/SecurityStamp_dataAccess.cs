/*
 * Maps rows of the SecurityStamp table to and from SecurityStamp_rowdata objects on top of
 * DataAccessBase. insert and update first stamp the row with the current clock instant, truncated
 * to centiseconds, and then build a parameterized command and run it through DoQuery. Because the
 * stamp is written back onto the row object, the caller holds the same date that was stored.
 * ReadRows turns a reader's result set into row objects. The overridden properties give the base
 * class the table name, alias, standard column list and soft-delete flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    using Silhouette.DataAccess.Domain.RowClasses;
    using Silhouette.DataAccess.Extensions;
    using Silhouette.DataAccess.Framework;

    internal abstract class SecurityStamp_dataAccess : DataAccessBase<SecurityStamp_rowdata>
    {
        /// <summary>
        /// Source of every serverChangeDate stamp; the constructor falls back to the system clock
        /// when none is passed.
        /// </summary>
        private readonly IClock clock;

        public SecurityStamp_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(SecurityStamp_rowdata row)
        {
            // The timestamp is assigned to the caller's row before the command runs, so the object
            // and the stored value agree.
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            const string sql = "insert [SecurityStamp] (id, [staffUserFk], [serverChangeDate]) values(@id, @staffUserFk, @serverChangeDate)";

            using (IDbCommand cm = this.GetCommand(sql))
            {
                cm.AddParameterWithValue("@id", DbType.Guid, row.id);
                cm.AddParameterWithValue("@staffUserFk", DbType.Guid, this.nullForNothing(row.staffUserFk));
                // The instant is sent as a UTC DateTime; ReadRows converts it back with
                // ToInstantFromUtc.
                cm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

                this.DoQuery(cm);
            }
        }

        public void update(SecurityStamp_rowdata row)
        {
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            const string sql =
                    "update [SecurityStamp] set [staffUserFk] = @staffUserFk, " +
                                                "[modSyncState] = @modSyncState, " +
                                                "[serverChangeDate] = @serverChangeDate  where id = @id";

            using (IDbCommand cm = this.GetCommand(sql))
            {
                cm.AddParameterWithValue("@id", DbType.Guid, row.id);
                cm.AddParameterWithValue("@staffUserFk", DbType.Guid, this.nullForNothing(row.staffUserFk));
                // Only the value 2 is kept; any other state, such as 0 or 3, is written as 1.
                cm.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cm.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

                this.DoQuery(cm);
            }
        }

        protected override List<SecurityStamp_rowdata> ReadRows(IDataReader reader)
        {
            var result = new List<SecurityStamp_rowdata>();

            // Ordinals are looked up once before the loop rather than for every row.
            int idOrdinal = reader.GetOrdinal("id");
            int staffUserFkOrdinal = reader.GetOrdinal("staffUserFk");
            int modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
            int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");

            var blobColTuples = new List<Tuple<string, int>>();

            while (reader.Read())
            {
                Guid _id = reader.GetGuid(idOrdinal);
                int _modSyncState = reader.GetInt32(modSyncStateOrdinal);
                Instant _serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();

                var row = new SecurityStamp_rowdata(_id, _modSyncState, _serverChangeDate);
                // staffUserFk is set after construction because the constructor takes only id,
                // sync state and change date.
                row.staffUserFk = reader.GetGuid(staffUserFkOrdinal);

                result.Add(row);
            }

            return result;
        }

        protected override string tableName
        {
            get { return "[SecurityStamp]"; }
        }

        protected override string tableNameAlias
        {
            get { return "[ss]"; }
        }

        protected override string standardColumns
        {
            // These columns are qualified with the [ss] alias from tableNameAlias, so a query
            // using them must alias the table that way.
            get { return " [ss].[id], [ss].[staffUserFk], [ss].[modSyncState], [ss].[serverChangeDate] "; }
        }

        protected override bool isSoftDelete
        {
            get { return false; }
        }
    }
}
