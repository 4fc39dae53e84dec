/*
 * Persists OrderAttribute rows, each holding an attribute type, an owning order and a string
 * value, through the DataAccessBase helpers. Before binding the row, insert and update stamp its
 * serverChangeDate from the injected clock, so the caller's object matches what is stored. update
 * also writes a modSyncState derived from the row's current one. ReadRows maps reader rows to
 * objects using the same seven columns that standardColumns lists under the [oa] alias.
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
	// DAL for OrderAttribute.
    internal abstract class OrderAttribute_dataAccess : DataAccessBase<OrderAttribute_rowdata>
    {
        /// <summary>
        /// A null clock becomes SystemClock.Instance, so the field is always usable and tests can
        /// pass a fixed clock instead.
        /// </summary>
        public OrderAttribute_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

		// Inserts a record into OrderAttribute.
        public void insert(OrderAttribute_rowdata row)
        {
            // The row is stamped in place before the SQL is built, so it carries the new date even
            // if DoQuery then throws.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not written on insert; only update sends a value for it.
            string query = "insert [OrderAttribute] " +
                            "(id, " +
                            "[attributeTypeFk], [orderFk], [value], [serverChangeDate], [isDeleted]" +
                            ") " +
                            "values(@id, " +
                            "@attributeTypeFk, @orderFk, @value, @serverChangeDate, @isDeleted" +
                            ")";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
                cmd.AddParameterWithValue("@orderFk", DbType.Guid, nullForNothing(row.orderFk));
                cmd.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
                // The change date is written as UTC, matching the DateHelper.ToInstantFromUtc
                // conversion in ReadRows.
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(cmd);
            }
        }
		
		// Update a record in OrderAttribute.
        public void update(OrderAttribute_rowdata row)
        {
            // The same in-place stamp as insert, taken before the command exists.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Only id selects the row, and attributeTypeFk, orderFk and value are all overwritten.
            // The changed-row count is not inspected, so a missing id does not raise an error
            // here.
            string query = "update [OrderAttribute] set " +
                            "[attributeTypeFk] = @attributeTypeFk, [orderFk] = @orderFk, [value] = @value, " +
                            "[modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
                            " where id = @id";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
                cmd.AddParameterWithValue("@orderFk", DbType.Guid, nullForNothing(row.orderFk));
                cmd.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
                // A row marked New stays New, and any other state is written as Changed. For
                // example, a row read back as Changed and updated again is still written as
                // Changed.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState==(int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(cmd);
            }
        }
        /// <summary>
        /// value is checked for NULL, since insert allows NULL through nullForNothing.
        /// attributeTypeFk and orderFk are Guids, which insert never writes as NULL.
        /// </summary>
        protected override List<OrderAttribute_rowdata> ReadRows(IDataReader reader)
        {
            var results = new List<OrderAttribute_rowdata>();

            // Ordinals are resolved once for all rows. GetOrdinal throws when a name is absent, so
            // any select reaching this method must return these seven columns.
            int idIndex = reader.GetOrdinal("id");
            int attributeTypeFkIndex = reader.GetOrdinal("attributeTypeFk");
            int orderFkIndex = reader.GetOrdinal("orderFk");
            int valueIndex = reader.GetOrdinal("value");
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

                // The constructor fills id, modSyncState and serverChangeDate; the remaining
                // fields are assigned from the same reader row below.
                var currentRow = new OrderAttribute_rowdata(id, modSyncState, serverChangeDate);

                currentRow.attributeTypeFk = reader.GetGuid(attributeTypeFkIndex);
                currentRow.orderFk = reader.GetGuid(orderFkIndex);
                currentRow.value = reader.IsDBNull(valueIndex) ? null : reader.GetString(valueIndex);
                currentRow.isDeleted = reader.GetBoolean(isDeletedIndex);

                results.Add(currentRow); // done!
            }

            return results;
        }

        protected override string tableName { get { return "[OrderAttribute]"; } }
        /// <summary>
        /// This alias prefixes every column in standardColumns; changing one requires changing the
        /// other.
        /// </summary>
        protected override string tableNameAlias { get { return "[oa]"; } }
        protected override string standardColumns { get {
            return " [oa].[id], [oa].[attributeTypeFk], [oa].[orderFk], [oa].[value], [oa].[modSyncState], [oa].[serverChangeDate], [oa].[isDeleted] "; } }
        protected override bool isSoftDelete { get { return true; } }

        /// <summary>
        /// Never null after construction, because of the SystemClock.Instance fallback.
        /// </summary>
        private readonly IClock clock;
    }
}
