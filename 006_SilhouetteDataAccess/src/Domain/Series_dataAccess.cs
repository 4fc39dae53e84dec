/*
 * Reads and writes rows of the Series table by building SQL text, binding values through
 * AddParameterWithValue and running the command through the inherited helpers GetCommand,
 * doSelectQuery, doSelectOneQuery, DoScalarQuery and DoQuery. Row-returning queries end up in
 * ReadRows, which maps the standard columns into Series_rowdata and then derives CreationDate from
 * the row's date and time zone id using the injected time zone provider. Timeline queries page
 * with a (date, id) keyset cursor plus a TOP limit, while the order-linking query pages with
 * offset and fetch. insert and update stamp serverChangeDate from the injected clock on the
 * caller's row before writing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using NodaTime;
using Silhouette.Shared.Util;
using System.Linq;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Both constructors must leave clock and timeZoneProvider set, because insert/update read
    /// clock and every row read uses timeZoneProvider.
    /// </summary>
    internal abstract class Series_dataAccess : DataAccessBase<Series_rowdata>
    {
        private readonly IDateTimeZoneProvider timeZoneProvider;
        private readonly IClock clock;

        /// <summary>
        /// Chains to the other constructor first, which sets the system clock and the Tzdb
        /// provider; the body then replaces the provider with the given one, which is allowed
        /// because readonly fields may be assigned in any constructor.
        /// </summary>
        public Series_dataAccess(IDataAccess dataAccess, IDateTimeZoneProvider timeZoneProvider) : this(dataAccess)
        {
            this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException(nameof(timeZoneProvider));
        }

        // custom code begin

        #region SelectByWound

        public List<Series_rowdata> SelectByWound(Guid woundId)
        {
            var query = "SELECT s.* FROM Series s WHERE s.woundFk = @woundFk AND s.isDeleted = 0 ORDER BY s.date";
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@woundFk", DbType.Guid, woundId);
                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Keyset paging, newest first: the sort is date DESC then id DESC, so id breaks ties
        /// between rows with the same date and the cursor condition resumes strictly after the last
        /// row of the previous page. Example: a cursor at (D, X) returns rows dated before D, plus
        /// rows dated exactly D whose id sorts below X.
        /// </summary>
        public List<Series_rowdata> SelectByWound(Guid woundId, CursorPagedRequest<AssessmentCursor> cursorPagedRequest, int limit, TimelineFilter timelineFilter)
        {
            var query = @"SELECT TOP (@limit) s.*
                        FROM Series s
                        INNER JOIN AssessmentTypeVersion atv on atv.id = s.assessmentTypeVersionFk
                        WHERE s.woundFk = @woundFk
                        AND s.isDeleted = 0 AND atv.isDeleted = 0";

            // The date range applies only when both bounds are set; a filter with only a start or
            // only an end date is ignored. BETWEEN includes both bounds.
            if (timelineFilter is { StartDate: not null, EndDate: not null })
            {
                query += " AND s.date BETWEEN @startDate AND @endDate";
            }

            // Assessment type ids are written into the SQL text, each wrapped in single quotes,
            // and compared to the version's assessmentTypeFk; an empty list adds no condition.
            if (timelineFilter?.AssessmentTypeIds != null && timelineFilter.AssessmentTypeIds.Any())
            {
                query += " AND atv.assessmentTypeFk IN (" + timelineFilter.AssessmentTypeIds.ToCommaSeparatedString(ListExtensions.Quote.Single) + ")";
            }

            // Without a cursor the query returns the first page, the newest @limit rows.
            if (cursorPagedRequest?.Cursor != null)
            {
                query += " AND (s.date < @cursorDate OR (s.date = @cursorDate AND s.id < @cursorId))";
            }

            query += " ORDER BY s.date DESC, s.id DESC";

            // Each parameter is added under the same condition that added its placeholder to the
            // query text, so the SQL and the bound values stay in step.
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@woundFk", DbType.Guid, woundId);
                cmd.AddParameterWithValue("@limit", DbType.Int32, limit);

                if (timelineFilter is { StartDate: not null, EndDate: not null })
                {
                    cmd.AddParameterWithValue("@startDate", DbType.DateTimeOffset, timelineFilter.StartDate.Value);
                    cmd.AddParameterWithValue("@endDate", DbType.DateTimeOffset, timelineFilter.EndDate.Value);
                }

                if (timelineFilter?.AssessmentTypeIds != null && timelineFilter.AssessmentTypeIds.Any())
                {
                    cmd.AddParameterWithValue("@assessmentTypeIds", DbType.String, String.Join(",", timelineFilter.AssessmentTypeIds));
                }

                if (cursorPagedRequest?.Cursor != null)
                {
                    cmd.AddParameterWithValue("@cursorDate", DbType.DateTimeOffset, cursorPagedRequest.Cursor.Date);
                    cmd.AddParameterWithValue("@cursorId", DbType.Guid, cursorPagedRequest.Cursor.Id);
                }

                return doSelectQuery(cmd);
            }
        }
        #endregion


        /// <summary>
        /// Returns the series linked to an order through non-deleted OrderSeries rows, newest
        /// first. The join is appended directly after the base select and uses the table alias, so
        /// it attaches to the Series table in that select.
        /// </summary>
        public List<Series_rowdata> SelectByOrder(Guid orderId)
        {
            var query = GetBasicSelect() + $@"
                        INNER JOIN OrderSeries os ON os.seriesFk = {tableNameAlias}.id AND os.orderFk = @orderId AND os.isDeleted = 0
                     ORDER BY {tableNameAlias}.date DESC";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@orderId", DbType.Guid, orderId);
                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Finds a subject's series whose assessment type version belongs to an attribute set that
        /// contains the given attribute type; every table on the join path must not be flagged
        /// deleted.
        /// </summary>
        public List<Series_rowdata> SelectByAttributeTypeAndSubject(Guid attributeTypeKey, Guid patientId, Guid? woundId)
        {
            var query = $@"
        SELECT    {standardColumns}
        FROM      dbo.AttributeType attype
                  INNER JOIN dbo.AttributeSet atset ON attype.attributeSetFk = atset.id
                  INNER JOIN dbo.AttributeSetAssessmentTypeVersion asatv ON asatv.attributeSetFk = atset.id
                  INNER JOIN dbo.AssessmentTypeVersion atv on atv.id = asatv.assessmentTypeVersionFk
                  INNER JOIN dbo.AssessmentType astype ON astype.id = atv.assessmentTypeFk
                  INNER JOIN {tableName} {tableNameAlias} ON atv.id = {tableNameAlias}.assessmentTypeVersionFk
        WHERE     attype.attributeTypeKey = @attributeTypeKey
                  AND attype.isDeleted = 0
                  AND atv.isDeleted = 0
                  AND atset.isDeleted = 0
                  AND asatv.isDeleted = 0
                  AND astype.isDeleted = 0
                  AND {tableNameAlias}.isDeleted = 0
                  AND {tableNameAlias}.patientFk = @patientId
                  AND {tableNameAlias}.woundFk {(woundId.HasValue ? "= @woundId" : "IS NULL")}";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@attributeTypeKey", DbType.Guid, attributeTypeKey);
                cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                if (woundId.HasValue)
                {
                    cmd.AddParameterWithValue("@woundId", DbType.Guid, woundId);
                }

                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Same keyset paging and filters as the wound timeline, but scoped to a patient and joined
        /// to AssessmentType so its type and deletion flag can be checked.
        /// </summary>
        public List<Series_rowdata> SelectPatientAssessments(Guid patientId, CursorPagedRequest<AssessmentCursor> cursorPagedRequest, int limit, bool includeWoundAssessments, TimelineFilter timelineFilter = null)
        {
            var query = @"SELECT TOP (@limit) s.*
                        FROM Series s
                        INNER JOIN AssessmentTypeVersion atv on atv.id = s.assessmentTypeVersionFk
                        INNER JOIN AssessmentType at on at.id = atv.assessmentTypeFk
                        WHERE s.patientFk = @patientFk
                        AND s.isDeleted = 0 AND atv.isDeleted = 0 AND at.isDeleted = 0
                        " + (includeWoundAssessments ? @" AND (at.type = 1 OR at.type = 2) " : " AND at.type = 1 ");

            if (timelineFilter is { StartDate: not null, EndDate: not null })
            {
                query += " AND s.date BETWEEN @startDate AND @endDate";
            }

            if (timelineFilter?.AssessmentTypeIds != null && timelineFilter.AssessmentTypeIds.Any())
            {
                // Here the ids are compared to AssessmentType.id directly; through the join this
                // is the same value as atv.assessmentTypeFk used in the wound query.
                query += " AND at.id IN (" + String.Join(",", timelineFilter.AssessmentTypeIds.Select(id => $"'{id}'")) + ")";
            }

            if (cursorPagedRequest.Cursor != null)
            {
                query += " AND (s.date < @cursorDate OR (s.date = @cursorDate AND s.id < @cursorId))";
            }

            query += " ORDER BY s.date DESC, s.id DESC";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, patientId);
                cmd.AddParameterWithValue("@limit", DbType.Int32, limit);

                if (timelineFilter is { StartDate: not null, EndDate: not null })
                {
                    cmd.AddParameterWithValue("@startDate", DbType.DateTimeOffset, timelineFilter.StartDate.Value);
                    cmd.AddParameterWithValue("@endDate", DbType.DateTimeOffset, timelineFilter.EndDate.Value);
                }

                if (timelineFilter?.AssessmentTypeIds != null && timelineFilter.AssessmentTypeIds.Any())
                {
                    cmd.AddParameterWithValue("@assessmentTypeIds", DbType.String, String.Join(",", timelineFilter.AssessmentTypeIds));
                }

                if (cursorPagedRequest.Cursor != null)
                {
                    cmd.AddParameterWithValue("@cursorDate", DbType.DateTimeOffset, cursorPagedRequest.Cursor.Date);
                    cmd.AddParameterWithValue("@cursorId", DbType.Guid, cursorPagedRequest.Cursor.Id);
                }

                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Unpaged and oldest first, unlike the timeline queries, and limited to type 2 assessment
        /// types.
        /// </summary>
        public List<Series_rowdata> SelectWoundAssessments(Guid patientId)
        {
            var query = @"SELECT s.*
                        FROM Series s
                        INNER JOIN AssessmentTypeVersion atv on atv.id = s.assessmentTypeVersionFk
                        INNER JOIN AssessmentType at on at.id = atv.assessmentTypeFk
                        WHERE s.patientFk = @patientFk
                        AND s.isDeleted = 0 AND atv.isDeleted = 0 AND at.isDeleted = 0
                        AND at.type = 2
                        ORDER BY s.date";

            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, patientId);
                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Counts series across all versions of an assessment type; only the series' own deletion
        /// flag is checked. COUNT always returns one row, so the scalar can be cast to int.
        /// </summary>
        public int CountByAssessmentType(Guid assessmentTypeId)
        {
            var query = @"SELECT COUNT(s.id) FROM Series s INNER JOIN AssessmentTypeVersion atv on atv.id = s.assessmentTypeVersionFk WHERE atv.assessmentTypeFk = @assessmentTypeId AND s.isdeleted = 0";
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@assessmentTypeId", DbType.Guid, assessmentTypeId);
                return (int)DoScalarQuery(cmd);
            }
        }

        #region CountAssessments

        /// <summary>
        /// Returns both counts in one round trip. When woundId is null the count spans all of the
        /// patient's series, including those with a wound.
        /// </summary>
        public (int assessmentCount, int signatureCount) CountAssessments(Guid patientId, Guid? woundId = null)
        {
            // The left join repeats a series once per signature, so series are counted with
            // DISTINCT while COUNT(sig.id) skips the NULL from series without signatures. Example:
            // series A with two signatures and series B with none give rows A-sig1, A-sig2,
            // B-null, so AssessmentCount = 2 and SignatureCount = 2.
            var query = $@"SELECT  TOP 1 COUNT(DISTINCT s.id) AS AssessmentCount, COUNT(sig.id) AS SignatureCount
                   FROM Series s
                   LEFT OUTER JOIN AssessmentSignature sig ON s.id = sig.seriesFk AND sig.isDeleted = 0
                   WHERE {(woundId != null ? " s.woundFk = @woundFk AND s.patientFk = @patientFk" : " s.patientFk = @patientFk")}
                   AND s.isDeleted = 0";
            // Opens its own connection and command instead of GetCommand, and reads both columns
            // through a data reader instead of a scalar query.
            using (var connectionWrapper = Database.Instance.GetConnection())
            {
                using (SqlCommand cmd = connectionWrapper.Connection.CreateCommand())
                {
                    cmd.AddParameterWithValue("@patientFk", DbType.Guid, patientId);
                    if (woundId != null)
                    {
                        cmd.AddParameterWithValue("@woundFk", DbType.Guid, woundId.Value);
                    }

                    cmd.CommandText = query;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var assessmentCount = reader.GetInt32(0);
                            var signatureCount = reader.GetInt32(1);
                            return (assessmentCount, signatureCount);
                        }
                        // An aggregate without GROUP BY always yields one row, so this fallback is
                        // a guard for the empty reader case.
                        return (0, 0);
                    }
                }
            }
        }

        #endregion CountAssessments

        /// <summary>
        /// The where clause uses the alias s, which is the same alias as [s] in the base distinct
        /// select, so the filter attaches to Series.
        /// </summary>
        public List<Series_rowdata> SelectByPatient(Guid patient)
        {
            var query = new StringBuilder();
            query.Append(GetBasicDistinctSelect());
            query.Append("where s.patientfk = @patientId AND s.isDeleted = 0 ");
            query.Append(" order by s.date desc");

            using (var cmd = GetCommand(query.ToString()))
            {
                cmd.AddParameterWithValue("@patientId", DbType.Guid, patient);
                return doSelectQuery(cmd);
            }
        }

        public bool ExistsInUnit(Guid unitId)
        {
            // "1" is the TOP count: the standard columns of at most one row are selected. Only
            // whether a row comes back matters, not its content.
            var query = GetBasicTopSelect(false, "s.createdInUnitFk = @unitId", "1");
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@unitId", DbType.Guid, unitId);
                return doSelectOneQuery(cmd) != null;
            }
        }

        #region Select assessments
        /// <summary>
        /// Returns the single newest non-deleted series of the patient, or null when there is none.
        /// </summary>
        public Series_rowdata SelectLatestByPatient(Guid patient)
        {
            var query =
                $@"select top (1) {standardColumns} from Series s
          where s.patientFk = @patientId and s.isDeleted = 0 order by s.date desc";

            Series_rowdata row = null;
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("patientId", DbType.Guid, patient);
                row = doSelectOneQuery(cmd);
            }
            return row;
        }

        /// <summary>
        /// An empty or null id collection returns an empty list without touching the database,
        /// since an empty IN () list would not be valid SQL.
        /// </summary>
        public List<Series_rowdata> SelectByIds(IReadOnlyCollection<Guid> assessmentIds)
        {
            if (assessmentIds == null || !assessmentIds.Any())
            {
                return new List<Series_rowdata>(0);
            }
            // Ids are written into the query as quoted literals; a Guid's default string form
            // holds only hex digits and dashes.
            var assessmentIdsString = String.Join(",", assessmentIds.Select(id => $"'{id}'").ToArray());
            var query = GetStandardSelect(false, $"id in ({assessmentIdsString})");
            using (var cmd = GetCommand(query))
            {
                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Selects the patient's series that could still be linked to an order: series of the
        /// patient behind the order's encounter, of the order's expected assessment type when one
        /// is set, and not already linked through a non-deleted OrderSeries row.
        /// </summary>
        private string BuildLinkableToOrderQuery(bool countOnly, string orderByStatement = "")
        {
            var query =
                $@"SELECT {(countOnly ? "COUNT(1)" : standardColumns)}
                          FROM [Order] o
                         INNER JOIN Encounter e ON e.id = o.encounterFk AND e.isDeleted = 0
                         INNER JOIN Series {tableNameAlias} ON {tableNameAlias}.patientFk = e.patientFk AND {tableNameAlias}.isDeleted = 0
                         INNER JOIN AssessmentTypeVersion atv on atv.id = {tableNameAlias}.assessmentTypeVersionFk
                         WHERE o.isDeleted = 0
                           AND o.id = @orderId
                           AND (o.expectedAssessmentTypeFk IS NULL OR atv.assessmentTypeFk = o.expectedAssessmentTypeFk)
                           AND NOT EXISTS (SELECT 1 FROM OrderSeries os WHERE os.orderFk = o.id AND os.seriesFk = {tableNameAlias}.id AND os.IsDeleted = 0)";

            // Paging is only appended for the row query; a COUNT returns one row. The @offset and
            // @fetch placeholder names must match those bound by AddPagingParameters in
            // SelectLinkableToOrder.
            if (!countOnly)
            {
                query += GetGeneralPageSizing(orderByStatement, "@offset", "@fetch");
            }
            return query;
        }

        /// <summary>
        /// Shares the query with SelectLinkableToOrder so the total and the pages use the same
        /// conditions.
        /// </summary>
        public int CountLinkableToOrder(Guid orderId)
        {
            var query = BuildLinkableToOrderQuery(true);
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@orderId", DbType.Guid, orderId);
                return (int)DoScalarQuery(cmd);
            }
        }

        /// <summary>
        /// Pages the linkable series newest first by date; callers use CountLinkableToOrder for the
        /// total.
        /// </summary>
        public List<Series_rowdata> SelectLinkableToOrder(Guid orderId, int offset, int fetch)
        {
            var tblAlias = tableNameAlias;
            var orderByStatement = $"{tblAlias}.date DESC";

            var query = BuildLinkableToOrderQuery(false, orderByStatement);
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@orderId", DbType.Guid, orderId);
                AddPagingParameters(cmd, offset, fetch, "@offset", "@fetch");
                return doSelectQuery(cmd);
            }
        }

        #endregion

        #region custom code
        /// <summary>
        /// Calls the sp_generateId stored procedure for the attribute type and casts its scalar
        /// result to string. It passes uniqueness checking off and leaves the table and column
        /// names null.
        /// </summary>
        public string GetGeneratedId(Guid attributeTypeId)
        {
            using (var command = GetCommand("sp_generateId"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.AddParameterWithValue("@attributeTypeId", DbType.Guid, attributeTypeId);
                command.AddParameterWithValue("@checkUnique", DbType.Boolean, false);
                command.AddParameterWithValue("@tableName", DbType.String, null);
                command.AddParameterWithValue("@columnName", DbType.String, null);

                return (string)DoScalarQuery(command);
            }
        }
        #endregion custom code

        /// <summary>
        /// When no clock is given, the system clock is used; the time zone provider defaults to
        /// Tzdb and is replaced by the other constructor when one is passed.
        /// </summary>
        public Series_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
            this.timeZoneProvider = DateTimeZoneProviders.Tzdb;
        }

        /// <summary>
        /// Mutates the caller's row: serverChangeDate is set to the current instant truncated to
        /// centiseconds before the insert, so the caller sees the stored value. modSyncState is not
        /// part of the insert column list.
        /// </summary>
        public void insert(Series_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            string query = "insert [Series] " +
                           "(id, [serverChangeDate], [isDeleted], [patientFk], [woundFk], [date], [timeZoneId], [lastCentralChangeDate], [assessmentTypeVersionFk], [createdInUnitFk], [lastSavedAnatomyFk]) " +
                           "values(@id, @serverChangeDate, @isDeleted, @patientFk, @woundFk, @date, @timeZoneId, @lastCentralChangeDate, @assessmentTypeVersionFk, @createdInUnitFk, @lastSavedAnatomyFk)";

            using (IDbCommand command = GetCommand(query))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                // serverChangeDate is sent as a UTC DateTime; ReadRows reads it back with
                // ToInstantFromUtc.
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                command.AddParameterWithValue("@woundFk", DbType.Guid, nullForNothing(row.woundFk));
                command.AddParameterWithValue("@date", DbType.DateTimeOffset, nullForNothing(row.date));
                command.AddParameterWithValue("@timeZoneId", DbType.String, nullForNothing(row.timeZoneId));
                command.AddParameterWithValue("@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate));
                command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
                command.AddParameterWithValue("@createdInUnitFk", DbType.Guid, nullForNothing(row.createdInUnitFk));
                command.AddParameterWithValue("@lastSavedAnatomyFk", DbType.Guid, nullForNothing(row.lastSavedAnatomyFk));

                DoQuery(command);
            }
        }

        /// <summary>
        /// Rewrites every column of the row with the given id and stamps serverChangeDate the same
        /// way insert does.
        /// </summary>
        public void update(Series_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            string query = "update " + tableName.Trim() + " set " +
                                 "[modSyncState] = @modSyncState, " +
                                 "[serverChangeDate] = @serverChangeDate, " +
                                 "[isDeleted] = @isDeleted, " +
                                 "[patientFk] = @patientFk, " +
                                 "[woundFk] = @woundFk, " +
                                 "[date] = @date, " +
                                 "[timeZoneId] = @timeZoneId, " +
                                 "[lastCentralChangeDate] = @lastCentralChangeDate, " +
                                 "[assessmentTypeVersionFk] = @assessmentTypeVersionFk, " +
                                 "[createdInUnitFk] = @createdInUnitFk, " +
                                 "[lastSavedAnatomyFk] = @lastSavedAnatomyFk  " +
                            "where id = @id";

            using (IDbCommand command = GetCommand(query))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                // Only two states are written: 2 is kept and any other value becomes 1. Example: 0
                // → 1, 2 → 2, 3 → 1.
                command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == 2 ? 2 : 1));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                command.AddParameterWithValue("@woundFk", DbType.Guid, nullForNothing(row.woundFk));
                command.AddParameterWithValue("@date", DbType.DateTimeOffset, nullForNothing(row.date));
                command.AddParameterWithValue("@timeZoneId", DbType.String, nullForNothing(row.timeZoneId));
                command.AddParameterWithValue("@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate));
                command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
                command.AddParameterWithValue("@createdInUnitFk", DbType.Guid, nullForNothing(row.createdInUnitFk));
                command.AddParameterWithValue("@lastSavedAnatomyFk", DbType.Guid, nullForNothing(row.lastSavedAnatomyFk));

                DoQuery(command);
            }
        }

        /// <summary>
        /// Column ordinals are resolved once before the loop, so every query whose rows reach this
        /// method must return all twelve columns by these names; queries selecting s.* or the
        /// standard columns do.
        /// </summary>
        protected override List<Series_rowdata> ReadRows(IDataReader reader)
        {
            var result = new List<Series_rowdata>();
            int id = reader.GetOrdinal("id");
            int modSyncState = reader.GetOrdinal("modSyncState");
            int serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int isDeleted = reader.GetOrdinal("isDeleted");
            int patientFk = reader.GetOrdinal("patientFk");
            int woundFk = reader.GetOrdinal("woundFk");
            int date = reader.GetOrdinal("date");
            int timeZoneId = reader.GetOrdinal("timeZoneId");
            int lastCentralChangeDate = reader.GetOrdinal("lastCentralChangeDate");
            int assessmentTypeVersionFk = reader.GetOrdinal("assessmentTypeVersionFk");
            int createdInUnitFk = reader.GetOrdinal("createdInUnitFk");
            int lastSavedAnatomyFk = reader.GetOrdinal("lastSavedAnatomyFk");

            var ordinalList = new List<Tuple<string, int>>();

            while (reader.Read())
            {
                var rowId = reader.GetGuid(id);
                var rowModSyncState = reader.GetInt32(modSyncState);
                // The stored server change date is treated as UTC and turned into an Instant, the
                // counterpart of ToDateTimeUtc in insert and update.
                var rowServerChangeDate = reader.GetDateTime(serverChangeDate).ToInstantFromUtc();

                // id, modSyncState and serverChangeDate go through the constructor; the other
                // columns are set afterwards, reading NULL only where a column is nullable.
                var row = new Series_rowdata(rowId, rowModSyncState, rowServerChangeDate);
                row.isDeleted = reader.GetBoolean(isDeleted); // Boolean - not nullable
                row.patientFk = reader.GetGuid(patientFk); // Guid - not nullable
                row.woundFk = reader.IsDBNull(woundFk) ? ((Guid?)null) : ((Guid?)reader.GetGuid(woundFk)); // Guid - nullable
                row.date = reader.GetDateTimeOffset(date); // DateTimeOffset - not nullable
                row.timeZoneId = reader.GetString(timeZoneId); // TimeZoneId - not nullable
                row.lastCentralChangeDate = reader.GetDateTimeUtc(lastCentralChangeDate); // DateTime - not nullable
                row.assessmentTypeVersionFk = reader.GetGuid(assessmentTypeVersionFk); // Guid - not nullable
                row.createdInUnitFk = reader.GetGuid(createdInUnitFk); // Guid - not nullable
                row.lastSavedAnatomyFk = reader.IsDBNull(lastSavedAnatomyFk) ? ((Guid?)null) : ((Guid?)reader.GetGuid(lastSavedAnatomyFk)); // Guid - nullable

                // Runs after all column values are set, because the derived properties depend on
                // date and timeZoneId.
                ReadAdditionalProperties(reader, row, ordinalList);

                result.Add(row);
            }

            return result;
        }

        // custom code begin
        private void ReadAdditionalProperties(IDataReader reader, Series_rowdata row, List<Tuple<string, int>> ordinalList)
        {
            // CreationDate combines the stored date with the row's time zone id, resolved through
            // the provider set in the constructor.
            row.CreationDate = DateHelper.FromDatabase(this.timeZoneProvider, row.date, row.timeZoneId);
        }
        // custom code end

        protected override string tableName => "[Series]";
        /// <summary>
        /// The bracketed alias [s] names the same alias as the bare s used in the hand-written
        /// queries.
        /// </summary>
        protected override string tableNameAlias => "[s]";
        /// <summary>
        /// Leading and trailing spaces let this string be spliced into SELECT lists without extra
        /// separators; the order matches the insert column list plus modSyncState.
        /// </summary>
        protected override string standardColumns =>
             @" [s].[id]," +
             @" [s].[modSyncState]," +
             @" [s].[serverChangeDate]," +
             @" [s].[isDeleted]," +
             @" [s].[patientFk]," +
             @" [s].[woundFk]," +
             @" [s].[date]," +
             @" [s].[timeZoneId]," +
             @" [s].[lastCentralChangeDate]," +
             @" [s].[assessmentTypeVersionFk]," +
             @" [s].[createdInUnitFk]," +
             @" [s].[lastSavedAnatomyFk] ";
        /// <summary>
        /// Deletion is a flag, so the hand-written queries here filter on isDeleted = 0 themselves.
        /// </summary>
        protected override bool isSoftDelete => true;
    }
}
