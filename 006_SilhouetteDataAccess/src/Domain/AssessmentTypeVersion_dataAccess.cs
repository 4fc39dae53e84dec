/*
 * Reads and writes rows of the AssessmentTypeVersion table. When selecting, it joins each version
 * to its AssessmentType row so that six type columns come back alongside the version columns.
 * GetStandardSelect sends queries through GetCustomStandardSelect, which builds the joined,
 * filtered and ordered SQL. ReadRows maps the version columns into AssessmentTypeVersion_rowdata.
 * It then uses ReadRowOrdinals and ReadAdditionalProperties to copy the joined type columns onto
 * each row, but only if all six are present in the result. insert and update write only the
 * version table, and both stamp serverChangeDate from the clock set in the constructor.
 */
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using NodaTime;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class AssessmentTypeVersion_dataAccess : DataAccessBase<AssessmentTypeVersion_rowdata>
    {
        /// <summary>
        /// These names serve both as column names looked up in the reader and as the switch cases
        /// in ReadAdditionalProperties. They must match the at.* columns selected in
        /// GetCustomStandardSelect.
        /// </summary>
        private const string ColumnNameOrderIndex = "orderIndex";
        private const string ColumnNameType = "type";
        private const string ColumnNameAbbreviation = "abbreviation";
        private const string ColumnNameApplicationRights = "applicationRights";
        private const string ColumnCanIncludeInProgressNote = "canIncludeInProgressNote";
        private const string ColumnIsAllNotesIncluded = "isAllNotesIncluded";

        /// <summary>
        /// Supplies serverChangeDate for insert and update. A fixed IClock passed to the
        /// constructor makes those stamps predictable.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// With the flag set, the base select is replaced by the joined one with no extra joins, so
        /// every standard query also returns the AssessmentType columns.
        /// </summary>
        protected override string GetStandardSelect(bool returnDeletedRows, string whereClause)
        {
            if (!useCustomStandardSelect)
            {
                return base.GetStandardSelect(returnDeletedRows, whereClause);
            }

            return GetCustomStandardSelect(returnDeletedRows, whereClause, null);
        }

        protected string GetCustomStandardSelect(bool returnDeletedRows, string whereClause, string extraTableJoins = null)
        {
            StringBuilder selectSQLBuilder = new StringBuilder();
            // The alias "at" given to AssessmentType in the join below is what these six extra
            // column references rely on.
            selectSQLBuilder.AppendFormat("SELECT {0}, at.orderIndex, at.type, at.applicationRights, at.abbreviation, at.canIncludeInProgressNote, at.isAllNotesIncluded FROM {1} {2}", standardColumns, tableName, tableNameAlias);
            // Because this is an inner join, a version whose assessmentTypeFk matches no
            // AssessmentType row is left out of every result.
            selectSQLBuilder.AppendFormat(" INNER JOIN AssessmentType at ON at.id = {0}.assessmentTypeFk ", tableNameAlias);
            // The spaces on both sides keep the extra join text from running into the join before
            // it or the WHERE after it.
            if (String.IsNullOrEmpty(extraTableJoins) == false)
            {
                selectSQLBuilder.Append(" ");
                selectSQLBuilder.Append(extraTableJoins);
                selectSQLBuilder.Append(" ");
            }

            if (!String.IsNullOrEmpty(whereClause))
            {
                selectSQLBuilder.Append("WHERE " + whereClause);
            }
            else
            {
                // "1=1" keeps the WHERE clause valid when no condition is given, so the deleted
                // filter below can always begin with " AND".
                selectSQLBuilder.Append("WHERE 1=1");
            }
            if (!returnDeletedRows)
            {
                // Both the version row and its joined type row must be undeleted for a row to be
                // returned.
                selectSQLBuilder.AppendFormat(" AND {0}.isDeleted = 0 AND at.isDeleted = 0", tableNameAlias);
            }

            // Results come back sorted by the type's orderIndex, not by any version column.
            selectSQLBuilder.AppendFormat(" ORDER BY at.orderIndex ");
            return selectSQLBuilder.ToString();
        }

        /// <summary>
        /// Read by GetStandardSelect to decide between the joined select and the base one.
        /// </summary>
        private readonly bool useCustomStandardSelect = true;

        public AssessmentTypeVersion_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        public void insert(AssessmentTypeVersion_rowdata row)
        {
            // The truncated stamp is kept on the row too, so the caller's object matches what was
            // written.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Only version columns are written. orderIndex, type and the other joined values on
            // the row are not saved by this statement, and neither is modSyncState.
            string insertSql = "insert [AssessmentTypeVersion] (id, [definitionVersion], [versionType], [assessmentTypeFk], [reportTemplateFk], [reportNameTemplate], [name], [description], [publishDate], [serverChangeDate], [isDeleted], [retiredDate]) values(@id, @definitionVersion, @versionType, @assessmentTypeFk, @reportTemplateFk, @reportNameTemplate, @name, @description, @publishDate, @serverChangeDate, @isDeleted, @retiredDate)";
            using (IDbCommand cmd = GetCommand(insertSql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@definitionVersion", DbType.Int32, nullForNothing(row.definitionVersion));
                cmd.AddParameterWithValue("@versionType", DbType.Int16, nullForNothing(row.versionType));
                cmd.AddParameterWithValue("@assessmentTypeFk", DbType.Guid, nullForNothing(row.assessmentTypeFk));
                cmd.AddParameterWithValue("@reportTemplateFk", DbType.Guid, nullForNothing(row.reportTemplateFk));
                cmd.AddParameterWithValue("@reportNameTemplate", DbType.String, nullForNothing(row.reportNameTemplate));
                cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
                cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
                cmd.AddParameterWithValue("@publishDate", DbType.DateTime, nullForNothing(row.publishDate));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@retiredDate", DbType.DateTime, nullForNothing(row.retiredDate));
                DoQuery(cmd);
            }
        }

        public void update(AssessmentTypeVersion_rowdata row)
        {
            // Stamped before the parameters are built, so the new value is both written and left
            // on the row.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // All version columns are overwritten, matched on id. An id with no matching row
            // changes nothing.
            string updateSql = "update [AssessmentTypeVersion] set [definitionVersion] = @definitionVersion, [versionType] = @versionType, [assessmentTypeFk] = @assessmentTypeFk, [reportTemplateFk] = @reportTemplateFk, [reportNameTemplate] = @reportNameTemplate, [name] = @name, [description] = @description, [publishDate] = @publishDate, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [retiredDate] = @retiredDate  where id = @id";
            using (IDbCommand cmd = GetCommand(updateSql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@definitionVersion", DbType.Int32, nullForNothing(row.definitionVersion));
                cmd.AddParameterWithValue("@versionType", DbType.Int16, nullForNothing(row.versionType));
                cmd.AddParameterWithValue("@assessmentTypeFk", DbType.Guid, nullForNothing(row.assessmentTypeFk));
                cmd.AddParameterWithValue("@reportTemplateFk", DbType.Guid, nullForNothing(row.reportTemplateFk));
                cmd.AddParameterWithValue("@reportNameTemplate", DbType.String, nullForNothing(row.reportNameTemplate));
                cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
                cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
                cmd.AddParameterWithValue("@publishDate", DbType.DateTime, nullForNothing(row.publishDate));
                // 2 is kept as 2, and any other value, for example 0, is written as 1.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == 2 ? 2 : 1));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@retiredDate", DbType.DateTime, nullForNothing(row.retiredDate));
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Ordinals for the thirteen version columns are found once before the loop. The joined
        /// type columns are looked up separately, so that a result set without them can still be
        /// read.
        /// </summary>
        protected override List<AssessmentTypeVersion_rowdata> ReadRows(IDataReader reader)
        {
            List<AssessmentTypeVersion_rowdata> result = new List<AssessmentTypeVersion_rowdata>();
            int ordinalForId = reader.GetOrdinal("id");
            int ordinalFor_definitionVersion = reader.GetOrdinal("definitionVersion");
            int ordinalFor_versionType = reader.GetOrdinal("versionType");
            int ordinalFor_assessmentTypeFk = reader.GetOrdinal("assessmentTypeFk");
            int ordinalFor_reportTemplateFk = reader.GetOrdinal("reportTemplateFk");
            int ordinalFor_reportNameTemplate = reader.GetOrdinal("reportNameTemplate");
            int ordinalFor_name = reader.GetOrdinal("name");
            int ordinalFor_description = reader.GetOrdinal("description");
            int ordinalFor_publishDate = reader.GetOrdinal("publishDate");
            int ordinalFor_modSyncState = reader.GetOrdinal("modSyncState");
            int ordinalFor_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ordinalFor_isDeleted = reader.GetOrdinal("isDeleted");
            int ordinalFor_retiredDate = reader.GetOrdinal("retiredDate");
            List<Tuple<string, int>> customOrdinals = new List<Tuple<string, int>>();
            // Leaves customOrdinals empty unless all six joined columns are present, in which case
            // it holds their names and positions for each row below.
            ReadRowOrdinals(reader, customOrdinals);
            while (reader.Read())
            {
                Guid id = reader.GetGuid(ordinalForId);
                int modSyncState = reader.GetInt32(ordinalFor_modSyncState);
                Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ordinalFor_serverChangeDate));
                bool isDeleted = reader.GetBoolean(ordinalFor_isDeleted);
                AssessmentTypeVersion_rowdata row = new AssessmentTypeVersion_rowdata(id, modSyncState, serverChangeDate);
                row.definitionVersion = reader.GetInt32(ordinalFor_definitionVersion);
                // versionType is read as a 16-bit value, matching the DbType.Int16 used when it is
                // written.
                row.versionType = reader.GetInt16(ordinalFor_versionType);
                row.assessmentTypeFk = reader.GetGuid(ordinalFor_assessmentTypeFk);
                // reportTemplateFk, reportNameTemplate, publishDate and retiredDate are the
                // columns checked for NULL. name, description and the rest are read directly.
                if (reader.IsDBNull(ordinalFor_reportTemplateFk))
                {
                    row.reportTemplateFk = null;
                }
                else
                {
                    row.reportTemplateFk = reader.GetGuid(ordinalFor_reportTemplateFk);
                }
                if (reader.IsDBNull(ordinalFor_reportNameTemplate))
                {
                    row.reportNameTemplate = null;
                }
                else
                {
                    row.reportNameTemplate = reader.GetString(ordinalFor_reportNameTemplate);
                }
                row.name = reader.GetString(ordinalFor_name);
                row.description = reader.GetString(ordinalFor_description);
                if (reader.IsDBNull(ordinalFor_publishDate))
                {
                    row.publishDate = null;
                }
                else
                {
                    row.publishDate = reader.GetDateTimeUtc(ordinalFor_publishDate);
                }
                row.isDeleted = reader.GetBoolean(ordinalFor_isDeleted);
                if (reader.IsDBNull(ordinalFor_retiredDate))
                {
                    row.retiredDate = null;
                }
                else
                {
                    row.retiredDate = reader.GetDateTimeUtc(ordinalFor_retiredDate);
                }
                // Applied per row after the version columns, using the positions found before the
                // loop. With an empty list this sets nothing.
                ReadAdditionalProperties(reader, row, customOrdinals);
                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Adds the name and position of each joined type column in a fixed order. If any lookup
        /// throws IndexOutOfRangeException, the list is emptied so that none of the six are read.
        /// For example, if abbreviation is missing, the entries already added for orderIndex and
        /// type are dropped too.
        /// </summary>
        private void ReadRowOrdinals(IDataReader reader, List<Tuple<string, int>> ordinalList)
        {
            try
            {
                ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnNameOrderIndex));
                ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnNameType));
                ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnNameAbbreviation));
                ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnNameApplicationRights));
                ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnCanIncludeInProgressNote));
                ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnIsAllNotesIncluded));
            }
            catch (IndexOutOfRangeException)
            {
                // Clearing instead of keeping a partial list makes the joined properties
                // all-or-nothing for the whole result set.
                ordinalList.Clear();
            }
        }

        /// <summary>
        /// Each list entry is matched by its column name to the row property it fills. Names with
        /// no case are ignored. The getters used, GetInt32, GetInt16 and GetBoolean, expect those
        /// columns to hold values of those types.
        /// </summary>
        private void ReadAdditionalProperties(IDataReader reader, AssessmentTypeVersion_rowdata row, List<Tuple<string, int>> ordinalList)
        {
            foreach (var item in ordinalList)
            {
                switch (item.Item1)
                {
                    case ColumnNameOrderIndex:
                        row.OrderIndex = reader.GetInt32(item.Item2);
                        break;
                    case ColumnNameType:
                        row.Type = reader.GetInt32(item.Item2);
                        break;
                    case ColumnNameAbbreviation:
                        if (reader.IsDBNull(item.Item2))
                        {
                            // Because the switch is inside the foreach, continue moves on to the
                            // next column, leaving Abbreviation as it was when the value is NULL.
                            continue;
                        }
                        row.Abbreviation = reader.GetString(item.Item2);
                        break;
                    case ColumnNameApplicationRights:
                        row.ApplicationRights = reader.GetInt16(item.Item2);
                        break;
                    case ColumnCanIncludeInProgressNote:
                        row.CanIncludeInProgressNote = reader.GetBoolean(item.Item2);
                        break;
                    case ColumnIsAllNotesIncluded:
                        row.IsAllNotesIncluded = reader.GetBoolean(item.Item2);
                        break;
                }
            }
        }

        protected override string tableName
        {
            get { return "[AssessmentTypeVersion]"; }
        }

        protected override string tableNameAlias
        {
            get { return "[atv]"; }
        }

        protected override string standardColumns
        {
            // Each entry carries the [atv] prefix from tableNameAlias. GetCustomStandardSelect
            // places this list ahead of the six at.* columns.
            get { return " [atv].[id], [atv].[definitionVersion], [atv].[versionType], [atv].[assessmentTypeFk], [atv].[reportTemplateFk], [atv].[reportNameTemplate], [atv].[name], [atv].[description], [atv].[publishDate], [atv].[modSyncState], [atv].[serverChangeDate], [atv].[isDeleted], [atv].[retiredDate] "; }
        }

        protected override bool isSoftDelete
        {
            // GetCustomStandardSelect applies its own isDeleted filter to both tables without
            // reading this flag.
            get { return true; }
        }

    }
}
