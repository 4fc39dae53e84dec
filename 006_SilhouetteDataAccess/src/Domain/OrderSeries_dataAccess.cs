/*
 * Stores and queries OrderSeries rows, each linking an orderFk to a seriesFk, on top of
 * DataAccessBase. Before binding the row, insert and update stamp its serverChangeDate from the
 * injected clock, and update also writes a modSyncState derived from the row's current one. That
 * stamp is what SelectLatestBySeriesId sorts on to pick the most recently changed link for a
 * series. The other readers filter by order, or by order and series, and return lists or a count.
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
	// DAL for OrderSeries.
    internal abstract class OrderSeries_dataAccess : DataAccessBase<OrderSeries_rowdata>
    {
        /// <summary>
        /// A missing clock becomes SystemClock.Instance, so the stamped dates follow wall-clock
        /// time unless a caller injects another IClock.
        /// </summary>
        public OrderSeries_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

		// Inserts a record into OrderSeries.
        public void insert(OrderSeries_rowdata row)
        {
            // The stamp lands on the caller's object first, so it is kept even if the insert
            // throws.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is absent from the insert; only update writes it.
            string query = "insert [OrderSeries] " +
                            "(id, " +
                            "[orderFk], [seriesFk], [serverChangeDate], [isDeleted]" +
                            ") " +
                            "values(@id, " +
                            "@orderFk, @seriesFk, @serverChangeDate, @isDeleted" +
                            ")";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@orderFk", DbType.Guid, nullForNothing(row.orderFk));
                cmd.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(cmd);
            }
        }
		
		// Update a record in OrderSeries.
        public void update(OrderSeries_rowdata row)
        {
            // This stamp also moves the row to the front of SelectLatestBySeriesId's ordering for
            // its series.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // Only id selects the row, and both foreign keys are rewritten from the object. The
            // affected-row count is not checked.
            string query = "update [OrderSeries] set " +
                            "[orderFk] = @orderFk, [seriesFk] = @seriesFk, " +
                            "[modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
                            " where id = @id";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@orderFk", DbType.Guid, nullForNothing(row.orderFk));
                cmd.AddParameterWithValue("@seriesFk", DbType.Guid, nullForNothing(row.seriesFk));
                // New stays New, and any other incoming state is written as Changed.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState==(int)ModSyncState.New) ? (int)ModSyncState.New : (int)ModSyncState.Changed);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

                DoQuery(cmd);
            }
        }
        /// <summary>
        /// The six ordinals are resolved once. orderFk and seriesFk are read with GetGuid and no
        /// IsDBNull check, so both must be non-null in every returned row.
        /// </summary>
        protected override List<OrderSeries_rowdata> ReadRows(IDataReader reader)
        {
            var results = new List<OrderSeries_rowdata>();

            int idIndex = reader.GetOrdinal("id");
            int orderFkIndex = reader.GetOrdinal("orderFk");
            int seriesFkIndex = reader.GetOrdinal("seriesFk");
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

                // Only the key, sync state and change date go through the constructor; the foreign
                // keys are set next.
                var currentRow = new OrderSeries_rowdata(id, modSyncState, serverChangeDate);

                currentRow.orderFk = reader.GetGuid(orderFkIndex);
                currentRow.seriesFk = reader.GetGuid(seriesFkIndex);
                currentRow.isDeleted = reader.GetBoolean(isDeletedIndex);

                results.Add(currentRow); // done!
            }

            return results;
        }

        protected override string tableName { get { return "[OrderSeries]"; } }
        protected override string tableNameAlias { get { return "[os]"; } }
        protected override string standardColumns { get {
            return " [os].[id], [os].[orderFk], [os].[seriesFk], [os].[modSyncState], [os].[serverChangeDate], [os].[isDeleted] "; } }
        protected override bool isSoftDelete { get { return true; } }

		// Count records form [OrderSeries] using foreign key [orderFk]
        public int CountForOrder(Guid orderId)
        {
			// Passes false in the slot the selectors below fill with includeDeleted, so this count
			// does not offer that choice.
			string query = GetStandardCount(false, "orderFk = @orderId" );

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@orderId", DbType.Guid, orderId);
                // The cast unboxes the scalar, so it must come back as a boxed Int32: a null
                // result or a wider integer type would throw here.
                return (int) DoScalarQuery(cmd);
            }
        }

		// Selects records from [OrderSeries] using keys [orderFk] and [seriesFk]
        public IList<OrderSeries_rowdata> SelectByOrderAndAssessment(Guid orderId, Guid assessmentId, bool includeDeleted = false)
        {
			// Both conditions must hold; the assessmentId argument is compared with seriesFk. The
			// result is a list, so duplicate links for the same pair all come back.
			string query = GetStandardSelect(includeDeleted, "orderFk = @orderId AND seriesFk = @assessmentId" );

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@orderId", DbType.Guid, orderId);
                cmd.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);
                return doSelectQuery(cmd);
            }
        }

		// Selects latest record from [OrderSeries] using keys [seriesFk]
        public OrderSeries_rowdata SelectLatestBySeriesId(Guid seriesId, bool includeDeleted = false)
        {
			// The "1" argument limits the select to a single row for this series.
			string query = GetBasicTopSelect(includeDeleted, "seriesFk = @seriesId", "1");
			// The ORDER BY is appended after the filter so the newest serverChangeDate comes
			// first. When two rows share the same stamp, the server chooses between them.
			query += " ORDER BY serverChangeDate DESC";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@seriesId", DbType.Guid, seriesId);
                return doSelectOneQuery(cmd);
            }
        }
		
		// Selects records from [OrderSeries] using foreign key [orderFk]
        public IList<OrderSeries_rowdata> SelectByOrderId(Guid orderId, bool includeDeleted = false)
        {
			// All links for the order are returned as a list, with includeDeleted passed through
			// to GetStandardSelect.
			string query = GetStandardSelect(includeDeleted, "orderFk = @orderId" );

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@orderId", DbType.Guid, orderId);
                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Never null after construction, because the constructor supplies SystemClock.Instance.
        /// </summary>
        private readonly IClock clock;
    }
}
