/*
 * Maps rows of the Mobile2DImageData table to Mobile2DImageData_rowdata objects and back, using
 * the command and query helpers inherited from DataAccessBase. Before insert and update build
 * their parameterised SQL, each stamps the row's serverChangeDate from the injected clock, so the
 * caller's object ends up holding the same timestamp that is written. ReadRows supplies the base
 * class with the mapping from an open reader to row objects. The tableName, tableNameAlias and
 * standardColumns overrides describe the same nine columns that ReadRows reads.
 * SelectWithExclusiveLock adds a single-row read by id under a row lock.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NodaTime;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
namespace Silhouette.DataAccess.Domain
{
	// DAL for Mobile2DImageData.
    internal abstract class Mobile2DImageData_dataAccess : DataAccessBase<Mobile2DImageData_rowdata>
    {
        /// <summary>
        /// A null clock falls back to SystemClock.Instance, so callers that pass none get
        /// wall-clock time, while a caller can inject its own IClock to get predictable
        /// serverChangeDate values.
        /// </summary>
        public Mobile2DImageData_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

		// Inserts a record into Mobile2DImageData.
        public void insert(Mobile2DImageData_rowdata row)
        {
            // This overwrites any serverChangeDate the caller set. The row object changes before
            // the SQL runs, so it keeps the new value even if the insert then throws.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not among the inserted columns, so the row's value for it is not
            // written by insert; only update sends it.
            string query = "insert [Mobile2DImageData] " +
                            "(id, " +
                            "[state], [acceptedByUser], [fiducialTypeFk], [imageScale], [imageCaptureFk], [serverChangeDate], [isDeleted]" +
                            ") " +
                            "values(@id, " +
                            "@state, @acceptedByUser, @fiducialTypeFk, @imageScale, @imageCaptureFk, @serverChangeDate, @isDeleted" +
                            ")";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@state", DbType.Int32, nullForNothing(row.state));
                cmd.AddParameterWithValue("@acceptedByUser", DbType.Boolean, nullForNothing(row.acceptedByUser));
                cmd.AddParameterWithValue("@fiducialTypeFk", DbType.Guid, nullForNothing(row.fiducialTypeFk));
                cmd.AddParameterWithValue("@imageScale", DbType.Double, nullForNothing(row.imageScale));
                cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
                // The Instant is written as a UTC DateTime, and ReadRows reverses this with
                // DateHelper.ToInstantFromUtc, so stored change dates are treated as UTC in both
                // directions.
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(cmd);
            }
        }
		
		// Update a record in Mobile2DImageData.
        public void update(Mobile2DImageData_rowdata row)
        {
            // This stamps the row in place exactly as insert does, and it happens before the
            // command is built, so the written value and the caller's object agree.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Only id selects the row, and every listed column is overwritten from the row object.
            // The method does not look at how many rows changed, so an unknown id still returns
            // normally.
            string query = "update [Mobile2DImageData] set " +
                            "[state] = @state, [acceptedByUser] = @acceptedByUser, [fiducialTypeFk] = @fiducialTypeFk, [imageScale] = @imageScale, " +
                            "[imageCaptureFk] = @imageCaptureFk, " +
                            "[modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
                            " where id = @id";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@state", DbType.Int32, nullForNothing(row.state));
                cmd.AddParameterWithValue("@acceptedByUser", DbType.Boolean, nullForNothing(row.acceptedByUser));
                cmd.AddParameterWithValue("@fiducialTypeFk", DbType.Guid, nullForNothing(row.fiducialTypeFk));
                cmd.AddParameterWithValue("@imageScale", DbType.Double, nullForNothing(row.imageScale));
                cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
                // A row whose modSyncState equals New is written as New. Every other value,
                // including one already equal to Changed, is written as Changed. So New in gives
                // New, and anything else gives Changed.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState==(int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(cmd);
            }
        }
        /// <summary>
        /// Ordinals are looked up once before the loop and reused for every row. GetOrdinal throws
        /// if a column is missing, so any select feeding this method must return all nine names
        /// used here.
        /// </summary>
        protected override List<Mobile2DImageData_rowdata> ReadRows(IDataReader reader)
        {
            var results = new List<Mobile2DImageData_rowdata>();

            int idIndex = reader.GetOrdinal("id");
            int stateIndex = reader.GetOrdinal("state");
            int acceptedByUserIndex = reader.GetOrdinal("acceptedByUser");
            int fiducialTypeFkIndex = reader.GetOrdinal("fiducialTypeFk");
            int imageScaleIndex = reader.GetOrdinal("imageScale");
            int imageCaptureFkIndex = reader.GetOrdinal("imageCaptureFk");
            int modSyncStateIndex = reader.GetOrdinal("modSyncState");
            int serverChangeDateIndex = reader.GetOrdinal("serverChangeDate");
            int isDeletedIndex = reader.GetOrdinal("isDeleted");

            var columnNameAndOrdinalPairs = new List<Tuple<string,int>>();

            while(reader.Read()) 
            {
                Guid id = reader.GetGuid(idIndex);
                int modSyncState = reader.GetInt32(modSyncStateIndex);
                Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateIndex));
                bool isDeleted = reader.GetBoolean(isDeletedIndex);

                // The constructor takes only the key, sync state and change date; every other
                // field is assigned afterwards from the same reader row.
                var currentRow = new Mobile2DImageData_rowdata(id, modSyncState, serverChangeDate);

                // state, acceptedByUser and fiducialTypeFk are read without an IsDBNull check, so
                // these columns must be non-null in every returned row, or the typed getter
                // throws.
                currentRow.state = reader.GetInt32(stateIndex);
                currentRow.acceptedByUser = reader.GetBoolean(acceptedByUserIndex);
                currentRow.fiducialTypeFk = reader.GetGuid(fiducialTypeFkIndex);
                // imageScale and imageCaptureFk are the nullable fields: a DBNull becomes null
                // instead of reaching the typed getter.
                if (reader.IsDBNull(imageScaleIndex)) { currentRow.imageScale = null; } else { currentRow.imageScale = reader.GetDouble(imageScaleIndex); }
                if (reader.IsDBNull(imageCaptureFkIndex)) { currentRow.imageCaptureFk = null; } else { currentRow.imageCaptureFk = reader.GetGuid(imageCaptureFkIndex); }
                currentRow.isDeleted = reader.GetBoolean(isDeletedIndex);

                results.Add(currentRow); // done!
            }

            return results;
        }

        protected override string tableName { get { return "[Mobile2DImageData]"; } }
        /// <summary>
        /// Every column in standardColumns is prefixed with this alias, so any query using those
        /// columns must name the table with the same alias.
        /// </summary>
        protected override string tableNameAlias { get { return "[m2did]"; } }
        protected override string standardColumns { get {
            return " [m2did].[id], [m2did].[state], [m2did].[acceptedByUser], [m2did].[fiducialTypeFk], [m2did].[imageScale], [m2did].[imageCaptureFk], [m2did].[modSyncState], [m2did].[serverChangeDate], [m2did].[isDeleted] "; } }
        protected override bool isSoftDelete { get { return true; } }

		// Reads a record in [Mobile2DImageData] locked.
        public Mobile2DImageData_rowdata SelectWithExclusiveLock(Guid id)
        {
			// The XLOCK and ROWLOCK hints take an exclusive lock on the matched row, which SQL
			// Server holds until the surrounding transaction ends. With no open transaction, the
			// lock lasts only for this statement.
			string query = "SELECT " + standardColumns + " FROM " + tableName + " " + tableNameAlias +  " WITH (XLOCK, ROWLOCK) WHERE id = @id";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, id);
                return doSelectOneQuery(cmd);
            }
        }

        /// <summary>
        /// Never null after construction, because the constructor substitutes SystemClock.Instance
        /// for a missing clock.
        /// </summary>
        private readonly IClock clock;
    }
}
