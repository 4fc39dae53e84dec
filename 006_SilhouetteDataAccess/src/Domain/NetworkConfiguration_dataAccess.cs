/*
 * Reads and writes NetworkConfiguration rows, which hold a description, type, SSID and key, using
 * the DataAccessBase command helpers. Before binding the passed row, insert and update stamp its
 * serverChangeDate from the clock, and update also chooses the modSyncState to write. ReadRows
 * maps reader rows to row objects, and the tableName, alias and standardColumns overrides describe
 * the same eight columns it reads. SelectAll and SelectByDescription build their SQL from
 * GetStandardSelect followed by GetGeneralOrderByString. SelectByDescription hands its single row
 * to NetworkConfiguration.Load and returns a domain object rather than a row.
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
	// DAL for NetworkConfiguration.
    internal abstract class NetworkConfiguration_dataAccess : DataAccessBase<NetworkConfiguration_rowdata>
    {
        /// <summary>
        /// A null clock falls back to SystemClock.Instance; passing an IClock makes the stamped
        /// change dates controllable.
        /// </summary>
        public NetworkConfiguration_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

		// Inserts a record into NetworkConfiguration.
        public void insert(NetworkConfiguration_rowdata row)
        {
            // The caller's row is changed in place before the insert runs, so it holds the new
            // serverChangeDate even if the insert then throws.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not part of the insert column list; only update writes that column.
            string query = "insert [NetworkConfiguration] " +
                            "(id, " +
                            "[networkDescription], [networkType], [networkSSID], [networkKey], [serverChangeDate], [isDeleted]" +
                            ") " +
                            "values(@id, " +
                            "@networkDescription, @networkType, @networkSSID, @networkKey, @serverChangeDate, @isDeleted" +
                            ")";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@networkDescription", DbType.String, nullForNothing(row.networkDescription));
                cmd.AddParameterWithValue("@networkType", DbType.Int32, nullForNothing(row.networkType));
                cmd.AddParameterWithValue("@networkSSID", DbType.String, nullForNothing(row.networkSSID));
                cmd.AddParameterWithValue("@networkKey", DbType.String, nullForNothing(row.networkKey));
                // The change date is stored as UTC, which ReadRows expects when it converts the
                // column back with DateHelper.ToInstantFromUtc.
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(cmd);
            }
        }
		
		// Update a record in NetworkConfiguration.
        public void update(NetworkConfiguration_rowdata row)
        {
            // The row is stamped in place, as in insert, before any parameter is bound.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Only id selects the row, and all four value columns are overwritten from the object.
            // How many rows changed is not inspected, so an unknown id returns normally.
            string query = "update [NetworkConfiguration] set " +
                            "[networkDescription] = @networkDescription, [networkType] = @networkType, [networkSSID] = @networkSSID, [networkKey] = @networkKey, " +
                            "[modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
                            " where id = @id";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@networkDescription", DbType.String, nullForNothing(row.networkDescription));
                cmd.AddParameterWithValue("@networkType", DbType.Int32, nullForNothing(row.networkType));
                cmd.AddParameterWithValue("@networkSSID", DbType.String, nullForNothing(row.networkSSID));
                cmd.AddParameterWithValue("@networkKey", DbType.String, nullForNothing(row.networkKey));
                // New stays New; any other incoming value, Changed included, is written as
                // Changed.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState==(int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(cmd);
            }
        }
        /// <summary>
        /// The eight ordinals are resolved once and reused for each row. GetOrdinal throws if the
        /// select omits one of these names, so custom selects must return them all.
        /// </summary>
        protected override List<NetworkConfiguration_rowdata> ReadRows(IDataReader reader)
        {
            var results = new List<NetworkConfiguration_rowdata>();

            int idIndex = reader.GetOrdinal("id");
            int networkDescriptionIndex = reader.GetOrdinal("networkDescription");
            int networkTypeIndex = reader.GetOrdinal("networkType");
            int networkSSIDIndex = reader.GetOrdinal("networkSSID");
            int networkKeyIndex = reader.GetOrdinal("networkKey");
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

                // Only id, modSyncState and serverChangeDate go through the constructor; the other
                // fields are assigned below.
                var currentRow = new NetworkConfiguration_rowdata(id, modSyncState, serverChangeDate);

                // None of the four value columns is checked with IsDBNull, so networkDescription,
                // networkType, networkSSID and networkKey must be non-null in every selected row,
                // or the typed getter throws.
                currentRow.networkDescription = reader.GetString(networkDescriptionIndex);
                currentRow.networkType = reader.GetInt32(networkTypeIndex);
                currentRow.networkSSID = reader.GetString(networkSSIDIndex);
                currentRow.networkKey = reader.GetString(networkKeyIndex);
                currentRow.isDeleted = reader.GetBoolean(isDeletedIndex);

                results.Add(currentRow); // done!
            }

            return results;
        }

        protected override string tableName { get { return "[NetworkConfiguration]"; } }
        /// <summary>
        /// standardColumns prefixes each column with this alias, so they must change together.
        /// </summary>
        protected override string tableNameAlias { get { return "[nc]"; } }
        protected override string standardColumns { get {
            return " [nc].[id], [nc].[networkDescription], [nc].[networkType], [nc].[networkSSID], [nc].[networkKey], [nc].[modSyncState], [nc].[serverChangeDate], [nc].[isDeleted] "; } }
        protected override bool isSoftDelete { get { return true; } }

		// Selects ALL records from [NetworkConfiguration]
        public List<NetworkConfiguration_rowdata> SelectAll()
        {
			// Passes false as the first argument, the slot the OrderSeries selectors fill with
			// their includeDeleted flag, with an empty filter. The base class's general ORDER BY
			// is appended and all returned rows come back as one list.
			string query = GetStandardSelect(false, string.Empty) + GetGeneralOrderByString();

            using (var cmd = GetCommand(query))
            {
                return doSelectQuery(cmd);
            }
        }

        public NetworkConfiguration SelectByDescription(String description)
        {
			// The description is bound as a parameter rather than spliced into the SQL text, so
			// its contents cannot alter the query.
			string query = GetStandardSelect(false, "networkDescription = @description " ) + GetGeneralOrderByString();

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@description", DbType.String, description);
                // The single row from doSelectOneQuery is passed straight to
                // NetworkConfiguration.Load, so callers receive a domain object instead of row
                // data.
                return NetworkConfiguration.Load(doSelectOneQuery(cmd));
            }
        }

        /// <summary>
        /// Set once in the constructor and never null, because of the SystemClock.Instance
        /// fallback.
        /// </summary>
        private readonly IClock clock;
    }
}
