/*
 * Reads and writes rows of the PatientShortlistCriteria table for DataAccessBase, mapping each
 * column to a PatientShortlistCriteria_rowdata. Both insert and update stamp the row's
 * serverChangeDate from the clock before building a parameterised command, so the caller's row
 * object carries the same timestamp that was stored. ReadRows turns a reader over standardColumns
 * into rows. The table name, alias and soft-delete flag reach the base class through overrides.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Properties;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Declared abstract, so it is used through a subclass; it adds the column mapping for
    /// PatientShortlistCriteria rows.
    /// </summary>
    abstract class PatientShortlistCriteria_dataAccess : DataAccessBase<PatientShortlistCriteria_rowdata>
    {
        /// <summary>
        /// Source of the serverChangeDate stamp for both insert and update.
        /// </summary>
        private readonly IClock clock;
        
        /// <summary>
        /// A null clock falls back to SystemClock.Instance, so an IClock only needs to be passed to
        /// control the stamped time.
        /// </summary>
        public PatientShortlistCriteria_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }
        public void insert(PatientShortlistCriteria_rowdata row)
        {
            // The stamp is passed through TruncateToCentiseconds and written back onto the row
            // before the insert runs, so after the call the row holds the stored timestamp.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not in the column list, so the insert leaves that column to whatever
            // the table gives it.
            string insertStatementText  = "insert [PatientShortlistCriteria] (id, [viewedWithinDays], [assignedToUnitWithinDays], [pinsExpireAfterDays], [staffUserFk], [serverChangeDate], [isDeleted]) values(@id, @viewedWithinDays, @assignedToUnitWithinDays, @pinsExpireAfterDays, @staffUserFk, @serverChangeDate, @isDeleted)";

            using (var insertStatement = GetCommand(insertStatementText)) {
                insertStatement.AddParameterWithValue("@id", DbType.Guid, row.id); 
                // The optional values go through the base class's nullForNothing, while id and
                // serverChangeDate are passed directly.
                insertStatement.AddParameterWithValue("@viewedWithinDays", DbType.Int32, nullForNothing(row.viewedWithinDays)); 
                insertStatement.AddParameterWithValue("@assignedToUnitWithinDays", DbType.Int32, nullForNothing(row.assignedToUnitWithinDays)); 
                insertStatement.AddParameterWithValue("@pinsExpireAfterDays", DbType.Int32, nullForNothing(row.pinsExpireAfterDays)); 
                insertStatement.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk)); 
                // The Instant is sent as a UTC DateTime, and ReadRows converts it back from UTC,
                // so both directions stay in UTC.
                insertStatement.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                insertStatement.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(insertStatement);
            }
        }
        public void update(PatientShortlistCriteria_rowdata row)
        {
            // Each update re-stamps serverChangeDate, replacing whatever the row held.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Every data column is overwritten and the row is matched only by id; an id with no
            // row matches nothing.
            string updateStatementText = "update [PatientShortlistCriteria] set [viewedWithinDays] = @viewedWithinDays, [assignedToUnitWithinDays] = @assignedToUnitWithinDays, [pinsExpireAfterDays] = @pinsExpireAfterDays, [staffUserFk] = @staffUserFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";

            using (var updateStatement = GetCommand(updateStatementText)) {
                updateStatement.AddParameterWithValue("@id", DbType.Guid, row.id);
                updateStatement.AddParameterWithValue("@viewedWithinDays", DbType.Int32, nullForNothing(row.viewedWithinDays));
                updateStatement.AddParameterWithValue("@assignedToUnitWithinDays", DbType.Int32, nullForNothing(row.assignedToUnitWithinDays));
                updateStatement.AddParameterWithValue("@pinsExpireAfterDays", DbType.Int32, nullForNothing(row.pinsExpireAfterDays));
                updateStatement.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
                // A row still marked New stays New, and any other state becomes Changed, so a row
                // that was never synced keeps its New state.
                updateStatement.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed); 
                updateStatement.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                updateStatement.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(updateStatement);
            }
        }

        /// <summary>
        /// Column ordinals are looked up once before the loop, so a missing column fails before any
        /// row is read, and each row uses index access.
        /// </summary>
        protected override List<PatientShortlistCriteria_rowdata> ReadRows(IDataReader reader)
        {
            List<PatientShortlistCriteria_rowdata> list = new List<PatientShortlistCriteria_rowdata>();
            int id = reader.GetOrdinal("id");
            int viewedWithinDays = reader.GetOrdinal("viewedWithinDays");
            int assignedToUnitWithinDays = reader.GetOrdinal("assignedToUnitWithinDays");
            int pinsExpireAfterDays = reader.GetOrdinal("pinsExpireAfterDays");
            int staffUserFk = reader.GetOrdinal("staffUserFk");
            int modSyncState = reader.GetOrdinal("modSyncState");
            int serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int isDeleted = reader.GetOrdinal("isDeleted");
            var idTupleList = new List<Tuple<string, int>>();

            // Each reader row yields one rowdata; an empty result returns an empty list, not null.
            while (reader.Read())
            {
                var readid = reader.GetGuid(id);
                int readmodSyncState = reader.GetInt32(modSyncState);
                Instant readserverChangeDate = reader.GetDateTime(serverChangeDate).ToInstantFromUtc();
                bool readisDeleted = reader.GetBoolean(isDeleted);
                // id, modSyncState and serverChangeDate go through the constructor; the other
                // columns are set afterwards.
                var readRow = new PatientShortlistCriteria_rowdata(readid, readmodSyncState, readserverChangeDate);
                // The three day counts are read with GetInt32 and no DBNull check, so the query
                // must return non-null values in these columns.
                readRow.viewedWithinDays = reader.GetInt32(viewedWithinDays); 
                readRow.assignedToUnitWithinDays = reader.GetInt32(assignedToUnitWithinDays); 
                readRow.pinsExpireAfterDays = reader.GetInt32(pinsExpireAfterDays); 

                // staffUserFk is the one column checked for DBNull here, so a null foreign key
                // comes back as null.
                if (reader.IsDBNull(staffUserFk)){
                    readRow.staffUserFk = null; 
                }
                else
                {
                    readRow.staffUserFk = reader.GetGuid(staffUserFk); 
                }
                readRow.isDeleted = reader.GetBoolean(isDeleted);

                list.Add(readRow);
            }
            return list;
        }

        protected override string tableName => "[PatientShortlistCriteria]"; 
        protected override string tableNameAlias => "[psc]";

        /// <summary>
        /// Every column is prefixed with the [psc] alias from tableNameAlias, and the names match
        /// the ones ReadRows looks up.
        /// </summary>
        protected override string standardColumns => " [psc].[id], [psc].[viewedWithinDays], [psc].[assignedToUnitWithinDays], [psc].[pinsExpireAfterDays], [psc].[staffUserFk], [psc].[modSyncState], [psc].[serverChangeDate], [psc].[isDeleted] ";

        /// <summary>
        /// True for this table, whose insert and update both write isDeleted.
        /// </summary>
        protected override bool isSoftDelete => true;
    }


}
