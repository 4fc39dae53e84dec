/*
 * Reads and writes rows of the AttributeType table, mapping each one to an AttributeType_rowdata
 * object. Query methods build SQL text, bind typed parameters through AddParameterWithValue, and
 * pass the command to doSelectQuery, which hands its reader to ReadRows, or to DoScalarQuery for
 * counts and generated ids. Deleted rows are filtered with isDeleted = 0 checks, often on every
 * joined table. insert and update stamp serverChangeDate from the injected clock on the row before
 * executing, so the caller's object carries the new timestamp. ReadRows expects every column
 * listed in standardColumns to be present in each result set.
 */
#pragma warning disable RCS1124, RCS1001, RCS1021, RCS1021, RCS1036, RCS1110, RCS1033, RCS1163, IDE0028, IDE1006, RCS1017, IDE0060

#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

#endregion

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Abstract data-access layer for attribute types; every method opens its own command in a
    /// using block, so nothing stays open between calls.
    /// </summary>
    internal abstract class AttributeType_dataAccess : DataAccessBase<AttributeType_rowdata>
    {
        /// <summary>
        /// Source of the current time for serverChangeDate stamps; the constructor falls back to
        /// SystemClock.Instance when none is given, so a caller can supply a fixed clock.
        /// </summary>
        private readonly IClock clock;
        /// <summary>
        /// Returns the attribute types of one attribute set, in orderIndex order; activeOnly false
        /// also asks GetStandardSelect for deleted rows.
        /// </summary>
        public List<AttributeType_rowdata> GetAttributeTypes(Guid attributeSetFk, bool activeOnly, bool showVisibleOnly)
        {
            // The visibility filter is a switch: with showVisibleOnly false, @isVisible is 0 and
            // the first branch matches every row; with true, only rows where isVisible = 1 pass.
            // The order-by string is appended after the where clause, which is why both fragments
            // keep their surrounding spaces.
            var getAttributeTypes = GetStandardSelect(returnDeletedRows: !activeOnly, whereClause: "attributeSetFk = @attributeSetFk and (@isVisible = 0  or isVisible = 1) ") + GetGeneralOrderByString();

            using (var command = GetCommand(getAttributeTypes))
            {
                command.AddParameterWithValue("@attributeSetFk", System.Data.DbType.Guid, attributeSetFk);
                // The boolean binds as 0 or 1, which is what the "@isVisible = 0" test in the
                // where clause compares against.
                command.AddParameterWithValue("@isVisible", System.Data.DbType.Boolean, showVisibleOnly);
                return doSelectQuery(command);
            }
        }
        /// <summary>
        /// Shared ordering for queries built by this class; leading and trailing spaces keep it
        /// valid when concatenated onto a where clause ending in ")".
        /// </summary>
        protected override string GetGeneralOrderByString()
        {
            return " order by orderIndex ";
        }
        /// <summary>
        /// Lists the attribute types linked to one search definition type, in the order given by
        /// the link table rather than by the attribute's own orderIndex.
        /// </summary>
        public IReadOnlyList<AttributeType_rowdata> GetBySearchDefinitionType(SearchDefinitionType searchDefinitionType)
        {
            // Only the attribute row and the SearchDefinitionAttributeType link row are filtered
            // on isDeleted; the attribute's set is not joined here.
            const string getBySearchDefinitionType = @"SELECT AttributeType.* FROM AttributeType
                  INNER JOIN SearchDefinitionAttributeType sdat ON sdat.attributeTypeFk = AttributeType.id
                  WHERE AttributeType.isDeleted = 0 AND sdat.isDeleted = 0 AND sdat.searchType = @searchType
                  ORDER BY sdat.orderIndex";

            using (var command = GetCommand(getBySearchDefinitionType))
            {
                // The enum is sent as its underlying int, matching the integer searchType column.
                command.AddParameterWithValue("@searchType", DbType.Int32, (int)searchDefinitionType);

                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Returns every non-deleted attribute type whose attribute set is also non-deleted.
        /// </summary>
        public List<AttributeType_rowdata> SelectAll()
        {
            // Ordering is by the attribute's orderIndex alone, so attributes from different sets
            // interleave; for example orderIndex 1 from set A, 1 from set B, then 2 from set A.
            const string selectAll = @"SELECT AttributeType.* FROM AttributeType
                  INNER JOIN AttributeSet atts ON atts.id = AttributeType.attributeSetFk
                  WHERE AttributeType.isDeleted = 0 AND atts.isDeleted = 0
                  ORDER BY AttributeType.orderIndex";

            using (var command = GetCommand(selectAll))
            {
                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Returns the attribute types reachable from one assessment type version through its
        /// attribute-set links, optionally narrowed to one data type.
        /// </summary>
        public List<AttributeType_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeVersionId, AttributeTypeDataType? dataType = null)
        {
            // ISNULL(@dataType, AttributeType.dataType) = AttributeType.dataType makes the filter
            // optional: with @dataType NULL the left side becomes the row's own dataType and the
            // comparison is true, while a value such as 4 keeps only rows whose dataType is 4.
            // Because atv.id is fixed, the first two order keys are constant and the result
            // follows set order then attribute order.
            const string selectByAssessmentTypeVersion = @"SELECT AttributeType.* FROM AttributeType
                  INNER JOIN AttributeSet atts ON atts.id = AttributeType.attributeSetFk
                  INNER JOIN AttributeSetAssessmentTypeVersion asa ON atts.id = asa.attributeSetFk
                  INNER JOIN AssessmentTypeVersion atv on atv.id = asa.assessmentTypeVersionFk
                  INNER JOIN AssessmentType ast on ast.id = atv.assessmentTypeFk
                  WHERE atv.id = @assessmentTypeVersionId AND ISNULL(@dataType, AttributeType.dataType) = AttributeType.dataType AND AttributeType.isDeleted = 0 AND atts.isDeleted = 0 AND asa.isDeleted = 0
                  ORDER BY ast.orderIndex, atv.name, asa.orderIndex, AttributeType.orderIndex";

            using (var command = GetCommand(selectByAssessmentTypeVersion))
            {
                command.AddParameterWithValue("@assessmentTypeVersionId", DbType.Guid, assessmentTypeVersionId);
                // A null dataType is bound as a null parameter, which is what switches the ISNULL
                // filter off.
                command.AddParameterWithValue("@dataType", DbType.Int32, dataType);

                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Reports whether any two AttributeType rows share a variableName, compared
        /// case-insensitively through LOWER.
        /// </summary>
        public bool HasDuplicateVariableNames()
        {
            // The inner query keeps one row per lowered name used more than once, and the outer
            // COUNT counts those names; "Age" and "age" form one group of 2 and give a count of 1.
            // There is no isDeleted filter, so deleted rows take part, and NULL names are
            // excluded.
            const string hasDuplicateVariableNames = @"SELECT COUNT(*) FROM (
	                  SELECT LOWER(variableName) as varName, count(*) AS usageCount FROM attributetype
	                  WHERE variableName IS NOT NULL
	                  GROUP BY LOWER(variableName)
	                  HAVING COUNT(*) > 1
                  ) AS foo";

            using (var command = GetCommand(hasDuplicateVariableNames))
            {
                // COUNT(*) comes back boxed as an int, so the cast unboxes it directly.
                return (int)DoScalarQuery(command) > 0;
            }
        }

        /// <summary>
        /// Returns the attribute types flagged isPersistent in the given assessment type version,
        /// walking from the assessment type down through version, link, set and attribute.
        /// </summary>
        public List<AttributeType_rowdata> GetPersistentAttributeTypes(Guid assessmentTypeVersionId)
        {
            // Each join carries its own isDeleted = 0 condition, so a deleted row at any level
            // hides every attribute below it. The query has no ORDER BY, so result order is
            // whatever the database returns.
            const string getPersistentAttributeTypes = @"SELECT attype.*
                      FROM AssessmentType asmtype
                           INNER JOIN AssessmentTypeVersion atv on atv.assessmentTypeFk = asmtype.id AND atv.isDeleted = 0
                           INNER JOIN AttributeSetAssessmentTypeVersion asat ON asat.assessmentTypeVersionFk = atv.id AND asat.isDeleted = 0
                           INNER JOIN AttributeSet aset ON aset.id = asat.attributeSetFk AND aset.isDeleted = 0
                           INNER JOIN AttributeType attype ON attype.attributeSetFk = aset.id AND attype.isDeleted = 0
                     WHERE asmtype.isDeleted = 0
                       AND atv.id = @assessmentTypeVersionId
                       AND attype.isPersistent = 1";

            using (var command = GetCommand(getPersistentAttributeTypes))
            {
                command.AddParameterWithValue("@assessmentTypeVersionId", DbType.Guid, assessmentTypeVersionId);

                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Loads the non-deleted attribute types whose id is in the given collection.
        /// </summary>
        public List<AttributeType_rowdata> GetAttributeTypesByIds(IReadOnlyCollection<Guid> attributeTypeIds)
        {
            // Null or empty input returns an empty list without touching the database, which also
            // avoids building an "id in ()" clause that would not parse.
            if (attributeTypeIds == null || !attributeTypeIds.Any())
            {
                return new List<AttributeType_rowdata>(0);
            }

            // Each Guid is formatted with its default hyphenated form and wrapped in single
            // quotes; two ids give "'<guid1>','<guid2>'", which is placed inside "id in (...)".
            // Duplicate ids in the input just repeat in the list and yield one row each.
            var idList = string.Join(",", attributeTypeIds.Select(id => $"'{id}'").ToArray());

            var filterString = GetStandardSelect(returnDeletedRows: false, whereClause: "id in (" + idList + ")");

            using (var command = GetCommand(filterString))
            {
                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Reports whether any non-deleted patient, wound, wound state, order or encounter
        /// attribute row refers to this attribute type.
        /// </summary>
        public bool HasValue(Guid attributeTypeId)
        {
            // The five subquery counts are added in one scalar result; counts of 0, 2, 0, 0 and 1
            // give 3, so the method returns true. A single @attributeTypeId parameter serves all
            // five subqueries.
            using (var command = GetCommand(@"SELECT
                          (SELECT COUNT(*) FROM PatientAttribute pa WHERE pa.isDeleted = 0 AND pa.attributeTypeFk = @attributeTypeId) +
                          (SELECT COUNT(*) FROM WoundAttribute wa WHERE wa.isDeleted = 0 AND wa.attributeTypeFk = @attributeTypeId) +
                          (SELECT COUNT(*) FROM WoundStateAttribute wsa WHERE wsa.isDeleted = 0 AND wsa.attributeTypeFk = @attributeTypeId) +
                          (SELECT COUNT(*) FROM OrderAttribute oa WHERE oa.isDeleted = 0 AND oa.attributeTypeFk = @attributeTypeId) +
                          (SELECT COUNT(*) FROM EncounterAttribute ea WHERE ea.isDeleted = 0 AND ea.attributeTypeFk = @attributeTypeId)"))
            {
                command.AddParameterWithValue("@attributeTypeId", DbType.Guid, attributeTypeId);
                return (int)DoScalarQuery(command) > 0;
            }
        }

        /// <summary>
        /// Checks whether a non-deleted attribute type already uses variableName, optionally
        /// ignoring rows with a given attributeTypeKey.
        /// </summary>
        public bool VariableNameExists(string variableName, Guid? excludedAttributeTypeKey)
        {
            // Unlike HasDuplicateVariableNames, this compares with "=" and no LOWER, so case
            // sensitivity depends on the column's collation.
            var sql = "SELECT COUNT(*) FROM AttributeType at WHERE at.variableName = @VariableName  AND at.isDeleted = 0 ";

            // The exclusion clause and its parameter are added under the same condition, so the
            // SQL never references a parameter that was not bound.
            if(excludedAttributeTypeKey.HasValue)
            {
                // Exclusion is by attributeTypeKey, not id, so every row sharing that key is
                // skipped.
                sql += " AND at.attributeTypeKey <> @ExcludedAttributeTypeKey";
            }

            using (var command = GetCommand(sql))
            {
                command.AddParameterWithValue("@VariableName", DbType.String, variableName);

                if (excludedAttributeTypeKey.HasValue)
                {
                    command.AddParameterWithValue("@ExcludedAttributeTypeKey", DbType.Guid, excludedAttributeTypeKey.Value);
                }

                var value = (int)DoScalarQuery(command);
                return value > 0;
            }
        }

        /// <summary>
        /// Returns the distinct non-deleted attribute types attached to any non-deleted version of
        /// the given assessment type whose versionType is not 3.
        /// </summary>
        public IReadOnlyList<AttributeType_rowdata> GetPublishedByAssessmentType(Guid assessmentTypeId)
        {
            // DISTINCT removes repeats when the same attribute set is linked to several qualifying
            // versions, since each link would otherwise return the set's attributes again. There
            // is no ORDER BY.
            const string getPublishedByAssessmentType = @"SELECT DISTINCT at.* FROM AttributeType at INNER JOIN AttributeSet aset ON aset.id = at.attributeSetFk AND aset.isDeleted = 0 INNER JOIN AttributeSetAssessmentTypeVersion asatv ON asatv.attributeSetFk = aset.id AND asatv.isDeleted = 0 INNER JOIN AssessmentTypeVersion atv on atv.id = asatv.assessmentTypeVersionFk and atv.isDeleted = 0 WHERE at.isDeleted = 0 AND atv.versionType <> 3 AND atv.assessmentTypeFk = @AssessmentTypeId";

            using (var command = GetCommand(getPublishedByAssessmentType))
            {
                command.AddParameterWithValue("@AssessmentTypeId", DbType.Guid, assessmentTypeId);

                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Calls the sp_generateId stored procedure and returns its scalar result as a string.
        /// </summary>
        public string GetGeneratedId(Guid attributeTypeId, bool checkUnique)
        {
            using (var command = GetCommand("sp_generateId"))
            {
                // CommandType.StoredProcedure makes the command text a procedure name rather than
                // SQL.
                command.CommandType = CommandType.StoredProcedure;
                command.AddParameterWithValue("@attributeTypeId", DbType.Guid, attributeTypeId);
                command.AddParameterWithValue("@checkUnique", DbType.Boolean, checkUnique);
                // The table and column parameters are filled only when checkUnique is true, as
                // "Patient" and "domainId"; otherwise both are sent as null.
                command.AddParameterWithValue("@tableName", DbType.String, checkUnique ? "Patient" : null);
                command.AddParameterWithValue("@columnName", DbType.String, checkUnique ? "domainId" : null);

                // The scalar is cast straight to string, so the procedure's first column is
                // expected to be text.
                return (string)DoScalarQuery(command);
            }
        }
        /// <summary>
        /// Passes the data-access object to the base class and keeps the clock, defaulting to the
        /// system clock when null.
        /// </summary>
        public AttributeType_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        /// <summary>
        /// Inserts a new AttributeType row from the given object, first stamping its
        /// serverChangeDate.
        /// </summary>
        public void insert(AttributeType_rowdata row)
        {
            // The timestamp is written onto the row itself before the insert runs, so the caller's
            // object holds it even if the query later fails. It goes through
            // TruncateToCentiseconds before use.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // The column list has no modSyncState, so the insert never sets it; update is where
            // that column is written.
            const string query = "insert [AttributeType] (id, [name], [dataType], [minValue], [maxValue], [attributeSetFk], [orderIndex], [step], [unitString], [isRequired], [isVisible], [isDeleted], [serverChangeDate], [variableName], [validationErrorMessage], [isMultiLine], [fieldWidth], [validationRegex], [warnIfNotUnique], [export], [exportName], [visibilityExpression], [identifier], [isPersistent], [imageCaptureSource], [attributeTypeKey], [acceptedFileTypes], [calculatedValueExpression], [calculatedValueDecimalPlaces], [isIdAutoGenerated], [idPrefix], [idDigits], [infoEditMode], [infoViewMode], [lookupTypeFk], [allowBarcode]) values(@id, @name, @dataType, @minValue, @maxValue, @attributeSetFk, @orderIndex, @step, @unitString, @isRequired, @isVisible, @isDeleted, @serverChangeDate, @variableName, @validationErrorMessage, @isMultiLine, @fieldWidth, @validationRegex, @warnIfNotUnique, @export, @exportName, @visibilityExpression, @identifier, @isPersistent, @imageCaptureSource, @attributeTypeKey, @acceptedFileTypes, @calculatedValueExpression, @calculatedValueDecimalPlaces, @isIdAutoGenerated, @idPrefix, @idDigits, @infoEditMode, @infoViewMode, @lookupTypeFk, @allowBarcode)";

            using (var command = GetCommand(query))
            {
                // id is bound directly and not wrapped in nullForNothing like the other fields.
                command.AddParameterWithValue("@id", System.Data.DbType.Guid, row.id);
                command.AddParameterWithValue("@name", System.Data.DbType.String, nullForNothing(row.name));
                command.AddParameterWithValue("@dataType", System.Data.DbType.Int32, nullForNothing(row.dataType));
                command.AddParameterWithValue("@minValue", System.Data.DbType.Decimal, nullForNothing(row.minValue));
                command.AddParameterWithValue("@maxValue", System.Data.DbType.Decimal, nullForNothing(row.maxValue));
                command.AddParameterWithValue("@attributeSetFk", System.Data.DbType.Guid, nullForNothing(row.attributeSetFk));
                command.AddParameterWithValue("@orderIndex", System.Data.DbType.Int32, nullForNothing(row.orderIndex));
                command.AddParameterWithValue("@step", System.Data.DbType.Decimal, nullForNothing(row.step));
                command.AddParameterWithValue("@unitString", System.Data.DbType.String, nullForNothing(row.unitString));
                command.AddParameterWithValue("@isRequired", System.Data.DbType.Boolean, nullForNothing(row.isRequired));
                command.AddParameterWithValue("@isVisible", System.Data.DbType.Boolean, nullForNothing(row.isVisible));
                command.AddParameterWithValue("@isDeleted", System.Data.DbType.Boolean, nullForNothing(row.isDeleted));
                // The NodaTime Instant is converted to a UTC DateTime for the DateTime parameter;
                // ReadRows reverses this with ToInstantFromUtc.
                command.AddParameterWithValue("@serverChangeDate", System.Data.DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@variableName", System.Data.DbType.String, nullForNothing(row.variableName));
                command.AddParameterWithValue("@validationErrorMessage", System.Data.DbType.String, nullForNothing(row.validationErrorMessage));
                command.AddParameterWithValue("@isMultiLine", System.Data.DbType.Boolean, nullForNothing(row.isMultiLine));
                command.AddParameterWithValue("@fieldWidth", System.Data.DbType.Int32, nullForNothing(row.fieldWidth));
                command.AddParameterWithValue("@validationRegex", System.Data.DbType.String, nullForNothing(row.validationRegex));
                command.AddParameterWithValue("@warnIfNotUnique", System.Data.DbType.Boolean, nullForNothing(row.warnIfNotUnique));
                command.AddParameterWithValue("@export", System.Data.DbType.Boolean, nullForNothing(row.export));
                command.AddParameterWithValue("@exportName", System.Data.DbType.String, nullForNothing(row.exportName));
                command.AddParameterWithValue("@visibilityExpression", System.Data.DbType.String, nullForNothing(row.visibilityExpression));
                command.AddParameterWithValue("@identifier", System.Data.DbType.Boolean, nullForNothing(row.identifier));
                command.AddParameterWithValue("@isPersistent", System.Data.DbType.Boolean, nullForNothing(row.isPersistent));
                // imageCaptureSource, calculatedValueDecimalPlaces and idDigits bind as Int16,
                // matching the GetInt16 reads in ReadRows.
                command.AddParameterWithValue("@imageCaptureSource", System.Data.DbType.Int16, nullForNothing(row.imageCaptureSource));
                command.AddParameterWithValue("@attributeTypeKey", System.Data.DbType.Guid, nullForNothing(row.attributeTypeKey));
                command.AddParameterWithValue("@acceptedFileTypes", System.Data.DbType.Int32, nullForNothing(row.acceptedFileTypes));
                command.AddParameterWithValue("@calculatedValueExpression", System.Data.DbType.String, nullForNothing(row.calculatedValueExpression));
                command.AddParameterWithValue("@calculatedValueDecimalPlaces", System.Data.DbType.Int16, nullForNothing(row.calculatedValueDecimalPlaces));
                command.AddParameterWithValue("@isIdAutoGenerated", System.Data.DbType.Boolean, nullForNothing(row.isIdAutoGenerated));
                command.AddParameterWithValue("@idPrefix", System.Data.DbType.String, nullForNothing(row.idPrefix));
                command.AddParameterWithValue("@idDigits", System.Data.DbType.Int16, nullForNothing(row.idDigits));
                command.AddParameterWithValue("@infoEditMode", System.Data.DbType.String, nullForNothing(row.infoEditMode));
                command.AddParameterWithValue("@infoViewMode", System.Data.DbType.String, nullForNothing(row.infoViewMode));
                command.AddParameterWithValue("@lookupTypeFk", System.Data.DbType.Guid, nullForNothing(row.lookupTypeFk));
                command.AddParameterWithValue("@allowBarcode", System.Data.DbType.Boolean, nullForNothing(row.allowBarcode));
                // DoQuery runs the command without reading rows back.
                DoQuery(command);
            }
        }

        /// <summary>
        /// Updates every column of the row matching row.id, stamping a fresh serverChangeDate
        /// first.
        /// </summary>
        public void update(AttributeType_rowdata row)
        {
            // As in insert, the row object is changed before the update is sent.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // The where clause matches on id only; nothing checks how many rows were affected, so
            // an unknown id changes nothing.
            const string query = "update [AttributeType] set [name] = @name, [dataType] = @dataType, [minValue] = @minValue, [maxValue] = @maxValue, [attributeSetFk] = @attributeSetFk, [orderIndex] = @orderIndex, [step] = @step, [unitString] = @unitString, [isRequired] = @isRequired, [isVisible] = @isVisible, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [variableName] = @variableName, [validationErrorMessage] = @validationErrorMessage, [isMultiLine] = @isMultiLine, [fieldWidth] = @fieldWidth, [validationRegex] = @validationRegex, [warnIfNotUnique] = @warnIfNotUnique, [export] = @export, [exportName] = @exportName, [visibilityExpression] = @visibilityExpression, [identifier] = @identifier, [isPersistent] = @isPersistent, [imageCaptureSource] = @imageCaptureSource, [attributeTypeKey] = @attributeTypeKey, [acceptedFileTypes] = @acceptedFileTypes, [calculatedValueExpression] = @calculatedValueExpression, [calculatedValueDecimalPlaces] = @calculatedValueDecimalPlaces, [isIdAutoGenerated] = @isIdAutoGenerated, [idPrefix] = @idPrefix, [idDigits] = @idDigits, [infoEditMode] = @infoEditMode, [infoViewMode] = @infoViewMode, [lookupTypeFk] = @lookupTypeFk, [allowBarcode] = @allowBarcode  where id = @id";

            using (var command = GetCommand(query))
            {
                command.AddParameterWithValue("@id", System.Data.DbType.Guid, row.id);
                command.AddParameterWithValue("@name", System.Data.DbType.String, nullForNothing(row.name));
                command.AddParameterWithValue("@dataType", System.Data.DbType.Int32, nullForNothing(row.dataType));
                command.AddParameterWithValue("@minValue", System.Data.DbType.Decimal, nullForNothing(row.minValue));
                command.AddParameterWithValue("@maxValue", System.Data.DbType.Decimal, nullForNothing(row.maxValue));
                command.AddParameterWithValue("@attributeSetFk", System.Data.DbType.Guid, nullForNothing(row.attributeSetFk));
                command.AddParameterWithValue("@orderIndex", System.Data.DbType.Int32, nullForNothing(row.orderIndex));
                command.AddParameterWithValue("@step", System.Data.DbType.Decimal, nullForNothing(row.step));
                command.AddParameterWithValue("@unitString", System.Data.DbType.String, nullForNothing(row.unitString));
                command.AddParameterWithValue("@isRequired", System.Data.DbType.Boolean, nullForNothing(row.isRequired));
                command.AddParameterWithValue("@isVisible", System.Data.DbType.Boolean, nullForNothing(row.isVisible));
                command.AddParameterWithValue("@isDeleted", System.Data.DbType.Boolean, nullForNothing(row.isDeleted));
                // modSyncState is written as 2 only when the row already holds 2, and as 1 for any
                // other value; a row holding 0 or 5 is saved with 1.
                command.AddParameterWithValue("@modSyncState", System.Data.DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                command.AddParameterWithValue("@serverChangeDate", System.Data.DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@variableName", System.Data.DbType.String, nullForNothing(row.variableName));
                command.AddParameterWithValue("@validationErrorMessage", System.Data.DbType.String, nullForNothing(row.validationErrorMessage));
                command.AddParameterWithValue("@isMultiLine", System.Data.DbType.Boolean, nullForNothing(row.isMultiLine));
                command.AddParameterWithValue("@fieldWidth", System.Data.DbType.Int32, nullForNothing(row.fieldWidth));
                command.AddParameterWithValue("@validationRegex", System.Data.DbType.String, nullForNothing(row.validationRegex));
                command.AddParameterWithValue("@warnIfNotUnique", System.Data.DbType.Boolean, nullForNothing(row.warnIfNotUnique));
                command.AddParameterWithValue("@export", System.Data.DbType.Boolean, nullForNothing(row.export));
                command.AddParameterWithValue("@exportName", System.Data.DbType.String, nullForNothing(row.exportName));
                command.AddParameterWithValue("@visibilityExpression", System.Data.DbType.String, nullForNothing(row.visibilityExpression));
                command.AddParameterWithValue("@identifier", System.Data.DbType.Boolean, nullForNothing(row.identifier));
                command.AddParameterWithValue("@isPersistent", System.Data.DbType.Boolean, nullForNothing(row.isPersistent));
                command.AddParameterWithValue("@imageCaptureSource", System.Data.DbType.Int16, nullForNothing(row.imageCaptureSource));
                command.AddParameterWithValue("@attributeTypeKey", System.Data.DbType.Guid, nullForNothing(row.attributeTypeKey));
                command.AddParameterWithValue("@acceptedFileTypes", System.Data.DbType.Int32, nullForNothing(row.acceptedFileTypes));
                command.AddParameterWithValue("@calculatedValueExpression", System.Data.DbType.String, nullForNothing(row.calculatedValueExpression));
                command.AddParameterWithValue("@calculatedValueDecimalPlaces", System.Data.DbType.Int16, nullForNothing(row.calculatedValueDecimalPlaces));
                command.AddParameterWithValue("@isIdAutoGenerated", System.Data.DbType.Boolean, nullForNothing(row.isIdAutoGenerated));
                command.AddParameterWithValue("@idPrefix", System.Data.DbType.String, nullForNothing(row.idPrefix));
                command.AddParameterWithValue("@idDigits", System.Data.DbType.Int16, nullForNothing(row.idDigits));
                command.AddParameterWithValue("@infoEditMode", System.Data.DbType.String, nullForNothing(row.infoEditMode));
                command.AddParameterWithValue("@infoViewMode", System.Data.DbType.String, nullForNothing(row.infoViewMode));
                command.AddParameterWithValue("@lookupTypeFk", System.Data.DbType.Guid, nullForNothing(row.lookupTypeFk));
                command.AddParameterWithValue("@allowBarcode", System.Data.DbType.Boolean, nullForNothing(row.allowBarcode));
                DoQuery(command);
            }
        }

        /// <summary>
        /// Turns a reader's result set into row objects; every column is looked up by name once
        /// before the loop, so any query feeding this must return all of them or GetOrdinal throws.
        /// </summary>
        protected override List<AttributeType_rowdata> ReadRows(IDataReader reader)
        {
            var retList = new List<AttributeType_rowdata>();
            var id = reader.GetOrdinal("id");
            var name = reader.GetOrdinal("name");
            var dataType = reader.GetOrdinal("dataType");
            var minValue = reader.GetOrdinal("minValue");
            var maxValue = reader.GetOrdinal("maxValue");
            var attributeSetFk = reader.GetOrdinal("attributeSetFk");
            var orderIndex = reader.GetOrdinal("orderIndex");
            var step = reader.GetOrdinal("step");
            var unitString = reader.GetOrdinal("unitString");
            var isRequired = reader.GetOrdinal("isRequired");
            var isVisible = reader.GetOrdinal("isVisible");
            var isDeleted = reader.GetOrdinal("isDeleted");
            var syncState = reader.GetOrdinal("modSyncState");
            var serverChangeDate = reader.GetOrdinal("serverChangeDate");
            var variableName = reader.GetOrdinal("variableName");
            var validationErrorMessage = reader.GetOrdinal("validationErrorMessage");
            var isMultiLine = reader.GetOrdinal("isMultiLine");
            var fieldWidth = reader.GetOrdinal("fieldWidth");
            var validationRegex = reader.GetOrdinal("validationRegex");
            var warnIfNotUnique = reader.GetOrdinal("warnIfNotUnique");
            var export = reader.GetOrdinal("export");
            var exportName = reader.GetOrdinal("exportName");
            var visibilityExpression = reader.GetOrdinal("visibilityExpression");
            var identifier = reader.GetOrdinal("identifier");
            var isPersistent = reader.GetOrdinal("isPersistent");
            var imageCaptureSource = reader.GetOrdinal("imageCaptureSource");
            var attributeTypeKey = reader.GetOrdinal("attributeTypeKey");
            var acceptedFileTypes = reader.GetOrdinal("acceptedFileTypes");
            var calculatedValueExpression = reader.GetOrdinal("calculatedValueExpression");
            var calculatedValueDecimalPlaces = reader.GetOrdinal("calculatedValueDecimalPlaces");
            var isIdAutoGenerated = reader.GetOrdinal("isIdAutoGenerated");
            var idPrefix = reader.GetOrdinal("idPrefix");
            var idDigits = reader.GetOrdinal("idDigits");
            var infoEditMode = reader.GetOrdinal("infoEditMode");
            var infoViewMode = reader.GetOrdinal("infoViewMode");
            var lookupTypeFk = reader.GetOrdinal("lookupTypeFk");
            var allowBarcode = reader.GetOrdinal("allowBarcode");

            while (reader.Read())
            {
                // Primary key is not nullable
                var row_id = reader.GetGuid(id);
                // id, modSyncState and serverChangeDate go to the constructor; every other field
                // is set afterwards.
                var row_syncState = reader.GetInt32(syncState);
                // The stored DateTime is treated as UTC when turned into an Instant, mirroring
                // ToDateTimeUtc in insert and update.
                var row_serverChangeDate = reader.GetDateTime(serverChangeDate).ToInstantFromUtc();

                var row = new AttributeType_rowdata(row_id, row_syncState, row_serverChangeDate);

                // name, variableName and exportName are read with GetString and no IsDBNull check,
                // so a NULL in those columns makes the read throw.
                row.name = reader.GetString(name);
                // dataType, attributeSetFk, orderIndex, fieldWidth and attributeTypeKey are read
                // without null checks, so these columns must hold values.
                row.dataType = reader.GetInt32(dataType);

                // Nullable columns follow one pattern: IsDBNull first, since the typed getters
                // throw on NULL.
                if(reader.IsDBNull(minValue))
                {
                    row.minValue = null;
                }
                else
                {
                    row.minValue = reader.GetDecimal(minValue);
                }

                if(reader.IsDBNull(maxValue))
                {
                    row.maxValue = null;
                }
                else
                {
                    row.maxValue = reader.GetDecimal(maxValue);
                }

                row.attributeSetFk = reader.GetGuid(attributeSetFk);
                row.orderIndex = reader.GetInt32(orderIndex);

                if(reader.IsDBNull(step))
                {
                    row.step = null;
                }
                else
                {
                    row.step = reader.GetDecimal(step);
                }

                if(reader.IsDBNull(unitString))
                {
                    row.unitString = null;
                }
                else
                {
                    row.unitString = reader.GetString(unitString);
                }

                // Flag columns read with GetBoolean need non-null bit values.
                row.isRequired = reader.GetBoolean(isRequired);
                row.isVisible = reader.GetBoolean(isVisible);
                row.isDeleted = reader.GetBoolean(isDeleted);
                row.variableName = reader.GetString(variableName);

                if(reader.IsDBNull(validationErrorMessage))
                {
                    row.validationErrorMessage = null;
                }
                else
                {
                    row.validationErrorMessage = reader.GetString(validationErrorMessage);
                }

                row.isMultiLine = reader.GetBoolean(isMultiLine);
                row.fieldWidth = reader.GetInt32(fieldWidth);

                if(reader.IsDBNull(validationRegex))
                {
                    row.validationRegex = null;
                }
                else
                {
                    row.validationRegex = reader.GetString(validationRegex);
                }

                row.warnIfNotUnique = reader.GetBoolean(warnIfNotUnique);
                row.export = reader.GetBoolean(export);
                row.exportName = reader.GetString(exportName);

                if(reader.IsDBNull(visibilityExpression))
                {
                    row.visibilityExpression = null;
                }
                else
                {
                    row.visibilityExpression = reader.GetString(visibilityExpression);
                }

                row.identifier = reader.GetBoolean(identifier);
                row.isPersistent = reader.GetBoolean(isPersistent);

                if(reader.IsDBNull(imageCaptureSource))
                {
                    row.imageCaptureSource = null;
                }
                else
                {
                    // Int16 read, matching the Int16 parameter type used on write.
                    row.imageCaptureSource = reader.GetInt16(imageCaptureSource);
                }

                row.attributeTypeKey = reader.GetGuid(attributeTypeKey);

                if(reader.IsDBNull(acceptedFileTypes))
                {
                    row.acceptedFileTypes = null;
                }
                else
                {
                    row.acceptedFileTypes = reader.GetInt32(acceptedFileTypes);
                }

                if(reader.IsDBNull(calculatedValueExpression))
                {
                    row.calculatedValueExpression = null;
                }
                else
                {
                    row.calculatedValueExpression = reader.GetString(calculatedValueExpression);
                }

                if(reader.IsDBNull(calculatedValueDecimalPlaces))
                {
                    row.calculatedValueDecimalPlaces = null;
                }
                else
                {
                    row.calculatedValueDecimalPlaces = reader.GetInt16(calculatedValueDecimalPlaces);
                }

                row.isIdAutoGenerated = reader.GetBoolean(isIdAutoGenerated);

                if(reader.IsDBNull(idPrefix))
                {
                    row.idPrefix = null;
                }
                else
                {
                    row.idPrefix = reader.GetString(idPrefix);
                }

                if(reader.IsDBNull(idDigits))
                {
                    row.idDigits = null;
                }
                else
                {
                    row.idDigits = reader.GetInt16(idDigits);
                }

                if(reader.IsDBNull(infoEditMode))
                {
                    row.infoEditMode = null;
                }
                else
                {
                    row.infoEditMode = reader.GetString(infoEditMode);
                }

                if(reader.IsDBNull(infoViewMode))
                {
                    row.infoViewMode = null;
                }
                else
                {
                    row.infoViewMode = reader.GetString(infoViewMode);
                }

                if(reader.IsDBNull(lookupTypeFk))
                {
                    row.lookupTypeFk = null;
                }
                else
                {
                    // The cast to Guid? only widens the value for the nullable property.
                    row.lookupTypeFk = (Guid?)reader.GetGuid(lookupTypeFk);
                }

                row.allowBarcode = reader.GetBoolean(allowBarcode);

                retList.Add(row);
            }

            // An empty result set returns an empty list rather than null.
            return retList;
        }

        /// <summary>
        /// Bracketed table name for this data-access class's table.
        /// </summary>
        protected override string tableName => "[AttributeType]";

        /// <summary>
        /// Alias that prefixes every column in standardColumns.
        /// </summary>
        protected override string tableNameAlias => "[at]";

        /// <summary>
        /// Columns match the names ReadRows looks up, including modSyncState and serverChangeDate;
        /// adding a column here without reading it, or reading one not listed, breaks the match.
        /// </summary>
        protected override string standardColumns => " [at].[id], [at].[name], [at].[dataType], [at].[minValue], [at].[maxValue], [at].[attributeSetFk], [at].[orderIndex], [at].[step], [at].[unitString], [at].[isRequired], [at].[isVisible], [at].[isDeleted], [at].[modSyncState], [at].[serverChangeDate], [at].[variableName], [at].[validationErrorMessage], [at].[isMultiLine], [at].[fieldWidth], [at].[validationRegex], [at].[warnIfNotUnique], [at].[export], [at].[exportName], [at].[visibilityExpression], [at].[identifier], [at].[isPersistent], [at].[imageCaptureSource], [at].[attributeTypeKey], [at].[acceptedFileTypes], [at].[calculatedValueExpression], [at].[calculatedValueDecimalPlaces], [at].[isIdAutoGenerated], [at].[idPrefix], [at].[idDigits], [at].[infoEditMode], [at].[infoViewMode], [at].[lookupTypeFk], [at].[allowBarcode] ";

        /// <summary>
        /// Marks AttributeType as soft-deleting, consistent with the isDeleted = 0 filters written
        /// into this class's queries.
        /// </summary>
        protected override bool isSoftDelete => true;
    }
}
