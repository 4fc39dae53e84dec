/*
 * Reads and writes rows of the soft-deletable [Order] table and runs the order search stored
 * procedure. Queries are built by appending joins, filters and ordering to the base class's select
 * or count text under the [o] alias, then run through GetCommand with typed parameters and mapped
 * back to Order_rowdata by ReadRows. The patient lookups share one query builder, so
 * CountForPatient and SelectByPatient always apply the same patient, deletion and status filters.
 * Search takes its own connection and reads two result sets: first a total, then a page of rows
 * with dynamic attribute columns. Insert and update stamp serverChangeDate from the injected clock
 * before writing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using NodaTime;

namespace Silhouette.DataAccess.Domain {
    #region DataAccess class (abstract)

    /// <summary>This type was auto-generated and is for internal use by the framework only, it should not be used by any other code. Instead, use the OrderDataAccess class.</summary>
    internal abstract class Order_dataAccess : DataAccessBase<Order_rowdata> {

        /// <summary>
        /// Time source for the serverChangeDate stamp written by insert and update; set once in the
        /// constructor.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// Returns the orders linked through OrderSeries whose seriesFk equals the given id, newest
        /// scheduled date first; the join excludes soft-deleted links and the WHERE clause excludes
        /// soft-deleted orders.
        /// </summary>
        public IList<Order_rowdata> SelectByAssessment(Guid assessmentId) {
            var sql = GetBasicSelect() + @"
        INNER JOIN OrderSeries os ON os.orderFk = " + tableNameAlias + @".id AND os.seriesFk = @assessmentId AND os.isDeleted = 0
        WHERE " + tableNameAlias + @".isDeleted = 0
        ORDER BY " + tableNameAlias + @".scheduledDateUtc DESC";
            
            using (var cmd = GetCommand(sql)) {
                cmd.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);
                return doSelectQuery(cmd);
            }
        }

        public int CountForPatient(Guid patientId, OrderStatus? status) {
            var sql = BuildFilterByPatientQuery(true);

            using (var cmd = GetCommand(sql)) {
                cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                cmd.AddParameterWithValue("@status", DbType.Int32, status);
                // The scalar result is unboxed straight to int, so the count query must return an
                // int value.
                return (int)DoScalarQuery(cmd);
            }
        }

        /// <summary>
        /// Returns one page of a patient's non-deleted orders, optionally limited to one status,
        /// sorted as sortExpression asks; offset and fetch are bound to the paging placeholders
        /// that BuildFilterByPatientQuery appends.
        /// </summary>
        public IList<Order_rowdata> SelectByPatient(Guid patientId, OrderStatus? status, int offset, int fetch, OrderSortExpression sortExpression) {
            // The ORDER BY text is built first because the paging clause appended by
            // BuildFilterByPatientQuery needs it.
            var orderBy = GetOrderBy(sortExpression);
            var sql = BuildFilterByPatientQuery(false, orderBy);

            using (var cmd = GetCommand(sql)) {
                cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                cmd.AddParameterWithValue("@status", DbType.Int32, status);
                AddPagingParameters(cmd, offset, fetch, "@offset", "@fetch");
                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Returns the orders linked to any non-deleted series of the wound. DISTINCT is used
        /// because one order can be linked to several series of the same wound, and the two joins
        /// would otherwise repeat it once per series.
        /// </summary>
        public IList<Order_rowdata> SelectByWound(Guid woundId) {
            var sql = GetBasicDistinctSelect() + @"
        INNER JOIN OrderSeries os ON " + tableNameAlias + @".id = os.orderFk AND os.isDeleted = 0
        INNER JOIN Series s ON os.seriesFk = s.id AND s.woundFk = @woundId AND s.isDeleted = 0
        WHERE " + tableNameAlias + @".isDeleted = 0
        ORDER BY " + tableNameAlias + @".scheduledDateUtc DESC";
            
            using (var cmd = GetCommand(sql)) {
                cmd.AddParameterWithValue("@woundId", DbType.Guid, woundId);
                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Builds ORDER BY column text from the sort field and direction. For example ScheduledDate
        /// with Descending gives "[o].scheduledDateUtc  DESC ", and with ascending only
        /// "[o].scheduledDateUtc ".
        /// </summary>
        private string GetOrderBy(OrderSortExpression sortExpression) {
            var orderBy = string.Empty;
            switch (sortExpression.Field) {
                case OrderSortField.OrderId: orderBy = orderBy + tableNameAlias + ".orderId "; break;
                case OrderSortField.ScheduledDate: orderBy = orderBy + tableNameAlias + ".scheduledDateUtc "; break;
                // Encounter.encounterId is only in scope because BuildFilterByPatientQuery joins
                // Encounter, so this field suits the patient query and no other.
                case OrderSortField.EncounterDomainId: orderBy = orderBy + "Encounter.encounterId "; break;
                // Any field outside the three listed throws here, before any SQL is built or run.
                default: throw new ArgumentOutOfRangeException("sortExpression", sortExpression, null);
            }

            if (sortExpression.Direction == SortDirection.Descending) {
                orderBy = orderBy + " DESC ";
            }

            return orderBy;
        }

        /// <summary>
        /// Shared by the count and the paged select so both apply identical joins and filters.
        /// countOnly picks the base count or select text; orderBy is used only when paging is
        /// added, so the count path can leave it empty.
        /// </summary>
        private string BuildFilterByPatientQuery(bool countOnly, string orderBy = "") {
            var sql = countOnly ? GetBasicCount() : GetBasicSelect();
            // The unqualified encounterFk refers to the order's column. The "@status IS NULL OR"
            // form makes a null status disable the status filter instead of matching nothing.
            sql = sql + $@" INNER JOIN Encounter ON Encounter.id = encounterFk
                   WHERE Encounter.patientFk = @patientId
                     AND {tableNameAlias}.isDeleted = 0 AND Encounter.isDeleted = 0
                     AND (@status IS NULL OR {tableNameAlias}.status = @status) ";

            // Paging is added only to the select; a count has no rows to page and no @offset or
            // @fetch parameters bound.
            if (!countOnly) {
                sql += GetGeneralPageSizing(orderBy, "@offset", "@fetch");
            }

            return sql;
        }

        /// <summary>
        /// Runs sp_searchOrders with free text, a table of attribute filters, paging and the staff
        /// user, and returns one page of results plus the total count. The sort key sent is the
        /// attribute type id from sortExpression, not its Field.
        /// </summary>
        public PaginatedDataset<OrderSearchResultRow> Search(string searchText, IList<SearchFilter> filters, int offset, int fetch, OrderSortExpression sortExpression, SilhouetteUserInfo user) {
            // Filters are turned into a DataTable so they can be passed as one structured
            // (table-valued) parameter.
            var filtersTable = MapFiltersToTable(filters);

            var sortDescending = sortExpression.Direction == SortDirection.Descending;

            using (var cnn = Database.Instance.GetConnection()) {
                using (var cmd = cnn.Connection.CreateCommand()) {
                    cmd.CommandText = "sp_searchOrders";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.AddParameterWithValue("@SearchText", DbType.String, searchText);
                    cmd.AddSqlParameterWithValue("@Filters", SqlDbType.Structured, filtersTable);
                    cmd.AddParameterWithValue("@SortBy", DbType.Guid, sortExpression.AttributeTypeId);
                    cmd.AddParameterWithValue("@SortDescending", DbType.Boolean, sortDescending);
                    cmd.AddParameterWithValue("@Offset", DbType.Int32, offset);
                    cmd.AddParameterWithValue("@Fetch", DbType.Int32, fetch);
                    cmd.AddParameterWithValue("@StaffUserId", DbType.Guid, user.StaffUserId);

                    using (WrapCommand(cmd)) {
                        using (var reader = cmd.ExecuteReader()) {
                            // No rows in the first result set means there is no total to read; an
                            // empty page with a total of 0 is returned.
                            if (!reader.HasRows) {
                                return new PaginatedDataset<OrderSearchResultRow>(new List<OrderSearchResultRow>(), 0);
                            }
                            
                            // The first result set holds one row whose first column is the total
                            // match count; NextResult then moves to the page of order rows.
                            reader.Read();
                            var total = reader.GetInt32(0);
                            reader.NextResult();   
                                             
                            return new PaginatedDataset<OrderSearchResultRow>(GetResults(reader), total);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each filter becomes one row of key, from and to; empty strings become null, so a filter
        /// with only ValueFrom set is sent with a null upper bound.
        /// </summary>
        private DataTable MapFiltersToTable(IList<SearchFilter> filters) {
            var table = new DataTable("filters");
            table.Columns.Add("attributeTypeKey", typeof(Guid));
            table.Columns.Add("databaseValueFrom", typeof(string));
            table.Columns.Add("databaseValueTo", typeof(string));

            foreach (var filter in filters) {
                var from = string.IsNullOrEmpty(filter.ValueFrom) ? null : filter.ValueFrom;
                var to = string.IsNullOrEmpty(filter.ValueTo) ? null : filter.ValueTo;
                table.Rows.Add(filter.AttributeTypeKey, from, to);
            }

            return table;
        }

        /// <summary>
        /// The first three columns are the order, encounter and patient ids; every later column is
        /// a search attribute whose column name is a GUID string. With five columns, the ids of
        /// columns 3 and 4 become attributeTypeIds[0] and [1].
        /// </summary>
        private IReadOnlyList<OrderSearchResultRow> GetResults(System.Data.SqlClient.SqlDataReader reader) {
            var result = new List<OrderSearchResultRow>();
            var table = reader.GetSchemaTable();
            var attributeTypeIds = new List<Guid>();
            var columns = table.Rows.Count;
            for (var i = 3; i < columns; i++) {
                // Column 0 of a schema table row is the column name; a name that is not a valid
                // GUID makes the Guid constructor throw.
                attributeTypeIds.Add(new Guid((string)table.Rows[i][0]));
            }

            while (reader.Read()) {
                var values = new object[columns];
                // GetValues returns how many columns it filled, which bounds the attribute loop
                // below.
                var read = reader.GetValues(values);
                var row = new OrderSearchResultRow {
                    OrderId = (Guid)values[0],
                    EncounterId = (Guid)values[1],
                    PatientId = (Guid)values[2],
                };

                for (var i = 3; i < read; i++) {
                    // Each attribute value is stored as text via ToString; a database NULL becomes
                    // an empty string.
                    row.Notes.Add(new AttributeValue {AttributeTypeId = attributeTypeIds[i - 3], DbValue = values[i].ToString()});
                }

                result.Add(row);
            }

            return result;
        }
        /// <summary>
        /// Without a clock, the system clock is used; a supplied clock fixes the stamps that insert
        /// and update write.
        /// </summary>
        public Order_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }
        /// <summary>
        /// The stamp is set on the row before the SQL runs, so the caller's row carries the same
        /// serverChangeDate that is written, and keeps it even if the query fails.
        /// </summary>
        public void insert(Order_rowdata row) {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var sql = "insert [Order] (id, [encounterFk], [serverChangeDate], [lastCentralChangeDate], [orderId], [scheduledDateUtc], [status], [description], [expectedAssessmentTypeFk], [maxAssessments], [isDeleted], [assessmentTypeVersionFk]) values(@id, @encounterFk, @serverChangeDate, @lastCentralChangeDate, @orderId, @scheduledDateUtc, @status, @description, @expectedAssessmentTypeFk, @maxAssessments, @isDeleted, @assessmentTypeVersionFk)";
            using (var cmd = GetCommand(sql)) {
                // Specify parameter types explicitly to ensure correct SQL being generated for null values (for example DBNull is passed for a null string but null is passed for a null integer)
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@encounterFk", DbType.Guid, nullForNothing(row.encounterFk));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate));
                cmd.AddParameterWithValue("@orderId", DbType.String, nullForNothing(row.orderId));
                cmd.AddParameterWithValue("@scheduledDateUtc", DbType.DateTime, nullForNothing(row.scheduledDateUtc));
                cmd.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
                cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
                cmd.AddParameterWithValue("@expectedAssessmentTypeFk", DbType.Guid, nullForNothing(row.expectedAssessmentTypeFk));
                cmd.AddParameterWithValue("@maxAssessments", DbType.Int32, nullForNothing(row.maxAssessments));
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Rewrites every column of the row matched by id with a fresh serverChangeDate.
        /// </summary>
        public void update(Order_rowdata row) {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            var sql = "update [Order] set [encounterFk] = @encounterFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [lastCentralChangeDate] = @lastCentralChangeDate, [orderId] = @orderId, [scheduledDateUtc] = @scheduledDateUtc, [status] = @status, [description] = @description, [expectedAssessmentTypeFk] = @expectedAssessmentTypeFk, [maxAssessments] = @maxAssessments, [isDeleted] = @isDeleted, [assessmentTypeVersionFk] = @assessmentTypeVersionFk  where id = @id";
            using (var cmd = GetCommand(sql)) {
                // Specify parameter types explicitly to ensure correct SQL being generated for null values (for example DBNull is passed for a null string but null is passed for a null integer)
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@encounterFk", DbType.Guid, nullForNothing(row.encounterFk));
                // Only 2 is passed through; any other modSyncState, such as 0 or 3, is written as
                // 1.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == 2 ? 2 : 1));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate));
                cmd.AddParameterWithValue("@orderId", DbType.String, nullForNothing(row.orderId));
                cmd.AddParameterWithValue("@scheduledDateUtc", DbType.DateTime, nullForNothing(row.scheduledDateUtc));
                cmd.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
                cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
                cmd.AddParameterWithValue("@expectedAssessmentTypeFk", DbType.Guid, nullForNothing(row.expectedAssessmentTypeFk));
                cmd.AddParameterWithValue("@maxAssessments", DbType.Int32, nullForNothing(row.maxAssessments));
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
                DoQuery(cmd);
            }
        }
        /// <summary>
        /// Column ordinals are looked up once before the loop. Only expectedAssessmentTypeFk and
        /// maxAssessments are checked for NULL, so every other column must hold a value or its
        /// getter throws.
        /// </summary>
        protected override List<Order_rowdata> ReadRows(IDataReader reader) {
            var rows = new List<Order_rowdata>();
            var id = reader.GetOrdinal("id");
            var encounterFk = reader.GetOrdinal("encounterFk");
            var modSyncState = reader.GetOrdinal("modSyncState");
            var serverChangeDate = reader.GetOrdinal("serverChangeDate");
            var lastCentralChangeDate = reader.GetOrdinal("lastCentralChangeDate");
            var orderId = reader.GetOrdinal("orderId");
            var scheduledDateUtc = reader.GetOrdinal("scheduledDateUtc");
            var status = reader.GetOrdinal("status");
            var description = reader.GetOrdinal("description");
            var expectedAssessmentTypeFk = reader.GetOrdinal("expectedAssessmentTypeFk");
            var maxAssessments = reader.GetOrdinal("maxAssessments");
            var isDeleted = reader.GetOrdinal("isDeleted");
            var assessmentTypeVersionFk = reader.GetOrdinal("assessmentTypeVersionFk");

            while(reader.Read()) {
                var idValue = reader.GetGuid(id);
                var modSyncStateValue = reader.GetInt32(modSyncState);
                var serverChangeDateValue = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate));
                var result = new Order_rowdata(idValue, modSyncStateValue, serverChangeDateValue) {
                    encounterFk = reader.GetGuid(encounterFk),
                    lastCentralChangeDate = reader.GetDateTimeUtc(lastCentralChangeDate),
                    orderId = reader.GetString(orderId),
                    scheduledDateUtc = reader.GetDateTimeUtc(scheduledDateUtc),
                    status = reader.GetInt32(status),
                    description = reader.GetString(description),
                    expectedAssessmentTypeFk = reader.IsDBNull(expectedAssessmentTypeFk) ? default(Guid?) : reader.GetGuid(expectedAssessmentTypeFk),
                    maxAssessments = reader.IsDBNull(maxAssessments) ? default(int?) : reader.GetInt32(maxAssessments),
                    isDeleted = reader.GetBoolean(isDeleted),
                    assessmentTypeVersionFk = reader.GetGuid(assessmentTypeVersionFk),
                };

                rows.Add(result);
            }
            return rows;
        }
        /// <summary>
        /// Table name, alias and column list used by the base class to build statements; the [o]
        /// alias must match the one used in the queries above, and the columns must include every
        /// name ReadRows looks up.
        /// </summary>
        protected override string tableName { get { return "[Order]"; } }
        protected override string tableNameAlias { get { return "[o]"; } }
        protected override string standardColumns { get { return " [o].[id], [o].[encounterFk], [o].[modSyncState], [o].[serverChangeDate], [o].[lastCentralChangeDate], [o].[orderId], [o].[scheduledDateUtc], [o].[status], [o].[description], [o].[expectedAssessmentTypeFk], [o].[maxAssessments], [o].[isDeleted], [o].[assessmentTypeVersionFk] "; } }
        /// <summary>
        /// Marks the table as soft-deleted through isDeleted, which the queries here also filter
        /// on.
        /// </summary>
        protected override bool isSoftDelete { get { return true; } }
    }


    #endregion
}
