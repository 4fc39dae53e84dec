/*
 * Reads and maintains the export working tables (dbo.ExportAssessmentData, dbo.ExportPatientData,
 * dbo.ExportWoundStateData, dbo.ExportImageData) that a clinical export draws on.
 * RunGenerationProcedureAsync runs a stored procedure chosen by export type. GetMeasurements,
 * NoteColumnHasValue, ImageColumnHasValue and GetRecords query those tables, and CleanupAsync
 * drops all four, so any read after cleanup finds them gone. Each public method opens its own
 * connection from the shared Database instance, and GetRecords keeps one connection open across
 * every page it streams. The only instance state is the page size fixed in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Measurements;

namespace Silhouette.DataAccess.Repositories
{
	public class ClinicalExportDataRepository : IClinicalExportDataRepository
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (ClinicalExportDataRepository));

		/// <summary>
		/// CleanupAsync drops these tables in this order. Each entry is placed as written into a
		/// drop statement, so it must be a valid schema-qualified table name.
		/// </summary>
		private static readonly string[] TemporaryExportTables =
		{
		    "dbo.ExportAssessmentData",
            "dbo.ExportPatientData",
            "dbo.ExportWoundStateData",
            "dbo.ExportImageData",
        };

	    /// <summary>
	    /// Sets the number of rows each GetRecords query fetches. GetRecords also uses it as the
	    /// threshold that marks the last page.
	    /// </summary>
	    private readonly int pageSize;
        public ClinicalExportDataRepository(int pageSize = 1000)
        {
            // Accepts 1 through 10000 inclusive. With a page size of zero, GetRecords would
            // re-query the same empty page without end, because a zero-row batch is never smaller
            // than the page size.
            if (pageSize <= 0 || pageSize > 10000)
            {
                throw new ArgumentOutOfRangeException(nameof(pageSize));
            }
            this.pageSize = pageSize;
        }

        /// <summary>
        /// Builds one ClinicalExportMeasurement per dbo.ExportImageData row of the given
        /// assessment, passing the island flag and area unit to each record unchanged. An
        /// assessment with no rows yields an empty list, not null.
        /// </summary>
        public IReadOnlyList<ClinicalExportMeasurement> GetMeasurements(Guid assessmentId, bool ignoreIslandsInAreaCalculations, MeasurementUnit areaUnit)
        {
            var records = new List<ClinicalExportMeasurement>();
            using (var connection = Database.Instance.GetConnection())
            using (var command = connection.Connection.CreateCommand())
            {
                command.CommandText = "select * from dbo.ExportImageData where AssessmentId = @assessmentId";
                command.AddParameterWithValue("@assessmentId", DbType.Guid, assessmentId);

                using (var reader = command.ExecuteReader())
                {
                    // Column ordinals are resolved once, only when rows exist, and reused for
                    // every row instead of looking up names per field.
                    if (reader.HasRows)
                    {
                        var assessmentIdIndex = reader.GetOrdinal("assessmentId");
                        var assessmentDateTimeOffsetIndex = reader.GetOrdinal("assessmentDateTimeOffset");
                        var assessmentTimeZoneIndex = reader.GetOrdinal("assessmentTimeZone");
                        var assessmentTypeIndex = reader.GetOrdinal("assessmentType");
                        var woundAttributeIdIndex = reader.GetOrdinal("woundAttributeId");
                        var attributeTypeIdIndex = reader.GetOrdinal("attributeTypeId");
                        var attributeTypeKeyIndex = reader.GetOrdinal("attributeTypeKey");
                        var imageCountIndex = reader.GetOrdinal("imageCount");
                        var imageWithOutlineCountIndex = reader.GetOrdinal("imageWithOutlineCount");
                        var outlineCountIndex = reader.GetOrdinal("outlineCount");
                        var zeroMeasurementCountIndex = reader.GetOrdinal("zeroMeasurementCount");
                        var islandCountIndex = reader.GetOrdinal("islandCount");
                        var areaIndex = reader.GetOrdinal("area");
                        var islandAreaIndex = reader.GetOrdinal("islandArea");
                        var perimeterIndex = reader.GetOrdinal("perimeter");
                        var islandPerimeterIndex = reader.GetOrdinal("islandPerimeter");
                        var maxDepthIndex = reader.GetOrdinal("maxDepth");
                        var meanDepthIndex = reader.GetOrdinal("meanDepth");
                        var volumeIndex = reader.GetOrdinal("volume");
                        var lengthIndex = reader.GetOrdinal("length");
                        var widthIndex = reader.GetOrdinal("width");
                        var rulerCountIndex = reader.GetOrdinal("rulerCount");
                        var rulerLengthIndex = reader.GetOrdinal("rulerLength");
                        var woundIdIndex = reader.GetOrdinal("woundId");
                        var woundBaselineDateTimeOffsetIndex = reader.GetOrdinal("woundBaselineDateTimeOffset");
                        var woundBaselineTimeZoneIndex = reader.GetOrdinal("woundBaselineTimeZone");
                        var baselineMeasurementDateIndex = reader.GetOrdinal("baselineAreaMeasurementDate");
                        var baselineMeasurementTimezoneIndex = reader.GetOrdinal("baselineAreaMeasurementTimezone");
                        var baselineAreaIndex = reader.GetOrdinal("baselineArea");
                        var baselineAreaAssessmentIdIndex = reader.GetOrdinal("baselineAreaAssessmentId");

                        while (reader.Read())
                        {
                            // Wound baseline fields are read only when the row has a wound. With a
                            // null woundId both stay null, whatever those columns hold.
                            var woundId = ReadGuidOrNull(reader, woundIdIndex);
                            OffsetDateTime? woundBaselineDateTime = null;
                            string woundBaselineTimeZone = null;

                            if (woundId != null)
                            {
                                woundBaselineDateTime = OffsetDateTime.FromDateTimeOffset(reader.GetDateTimeOffset(woundBaselineDateTimeOffsetIndex));
                                woundBaselineTimeZone = reader.GetString(woundBaselineTimeZoneIndex);
                            }

                            var assessmentData = new ClinicalExportMeasurement.AssessmentData(
                                reader.GetGuid(assessmentIdIndex),
                                OffsetDateTime.FromDateTimeOffset(reader.GetDateTimeOffset(assessmentDateTimeOffsetIndex)),
                                reader.GetString(assessmentTimeZoneIndex),
                                (AssessmentType.Type) reader.GetInt32(assessmentTypeIndex),
                                woundId,
                                woundBaselineDateTime,
                                woundBaselineTimeZone);
                            // The outlined figure passed on is outlineCount minus islandCount: 5
                            // outlines with 2 islands gives 3.
                            var outlineCount = reader.GetInt32(outlineCountIndex);
                            var islandCount = reader.GetInt32(islandCountIndex);
                            var outlined = outlineCount - islandCount;
                            var imageWithOutlineCount = reader.GetInt32(imageWithOutlineCountIndex);
                            var imageCount = reader.GetInt32(imageCountIndex);
                            // Nullable measurement columns go through ReadDoubleOrNull, so a
                            // database null becomes a null double instead of making GetDouble
                            // throw. The count columns are read as non-null integers.
                            var measurementData = new ClinicalExportMeasurement.MeasurementData(imageCount, imageWithOutlineCount, outlined, reader.GetInt32(islandCountIndex), ReadDoubleOrNull(reader, areaIndex), ReadDoubleOrNull(reader, islandAreaIndex), ReadDoubleOrNull(reader, perimeterIndex), ReadDoubleOrNull(reader, islandPerimeterIndex), ReadDoubleOrNull(reader, maxDepthIndex), ReadDoubleOrNull(reader, meanDepthIndex), ReadDoubleOrNull(reader, volumeIndex), ReadDoubleOrNull(reader, lengthIndex), ReadDoubleOrNull(reader, widthIndex), reader.GetInt32(rulerCountIndex), ReadDoubleOrNull(reader, rulerLengthIndex), reader.GetInt32(zeroMeasurementCountIndex));

                            // Baseline data exists only when the row names a baseline area
                            // assessment. Otherwise baselineData stays null and its date, time
                            // zone and area columns are not read.
                            var baselineAreaAssessmentId = ReadGuidOrNull(reader, baselineAreaAssessmentIdIndex);
                            ClinicalExportMeasurement.BaselineData baselineData = null;
                            if (baselineAreaAssessmentId != null)
                            {
                                baselineData = new ClinicalExportMeasurement.BaselineData(baselineAreaAssessmentId, OffsetDateTime.FromDateTimeOffset(reader.GetDateTimeOffset(baselineMeasurementDateIndex)), reader.GetString(baselineMeasurementTimezoneIndex), ReadDoubleOrNull(reader, baselineAreaIndex));
                            }

                            // The attribute type id, attribute type key and wound attribute id are
                            // read with GetGuid, so these columns must be non-null in every row.
                            var record = new ClinicalExportMeasurement(reader.GetGuid(attributeTypeIdIndex), reader.GetGuid(attributeTypeKeyIndex), reader.GetGuid(woundAttributeIdIndex), assessmentData, measurementData, baselineData, ignoreIslandsInAreaCalculations, areaUnit);
                            records.Add(record);
                        }
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// Runs the stored procedure that matches the export type for the given export id. The
        /// 600-second timeout replaces the default command timeout, giving the procedure ten
        /// minutes. The cancellation token is passed to the async execute.
        /// </summary>
        public async Task RunGenerationProcedureAsync(Guid clinicalExportId, ClinicalExportType clinicalExportType, CancellationToken cancellationToken)
        {
            using (var connection = Database.Instance.GetConnection())
            using (var command = connection.Connection.CreateCommand())
            {
                command.CommandTimeout = 600;
                command.CommandText = GetStoredProcedureName(clinicalExportType);
                command.CommandType = CommandType.StoredProcedure;
                command.AddParameterWithValue("@clinicalExportId", DbType.Guid, clinicalExportId);
	            await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

	    /// <summary>
	    /// Maps each supported export type to its procedure name. Any other value throws
	    /// ArgumentOutOfRangeException before the command executes.
	    /// </summary>
	    private string GetStoredProcedureName(ClinicalExportType clinicalExportType)
	    {
	        switch (clinicalExportType)
	        {
                case ClinicalExportType.Assessment:
	                return "sp_populateAssessmentExportData";
                case ClinicalExportType.Wound:
	                return "sp_populateWoundExportData";
                default:
	                throw new ArgumentOutOfRangeException(nameof(clinicalExportType), clinicalExportType, null);
	        }
	    }

	    /// <summary>
	    /// Drops the tables one after another, awaiting each drop. A SqlException on one table is
	    /// logged and does not stop the rest.
	    /// </summary>
	    public async Task CleanupAsync(CancellationToken cancellationToken)
        {
            foreach (var tableName in TemporaryExportTables)
            {
	            await DeleteTemporaryTableAsync(tableName, cancellationToken);
            }

        }

        /// <summary>
        /// Reports whether any row of the wound-state table (woundExport true) or the assessment
        /// table (false) holds a value other than null or an empty string in the named column. The
        /// name is bracket-quoted with each ']' doubled, so it is read as one identifier. A column
        /// that does not exist makes the query fail.
        /// </summary>
        public bool NoteColumnHasValue(string columnName, bool woundExport)
        {
            using (var connection = Database.Instance.GetConnection())
            using (var command = connection.Connection.CreateCommand())
            {
                var tableName = woundExport ? "dbo.ExportWoundStateData" : "dbo.ExportAssessmentData";
                var escapedColumnName = columnName?.Replace("]", "]]");
                command.CommandText = $"select case when EXISTS(select 1 from {tableName} where [{escapedColumnName}] is not null and [{escapedColumnName}]  <> '') then 1 else 0 end";
                // EXISTS inside CASE always yields one int, 1 or 0, so the scalar cast never meets
                // a null result.
                return (int)(command.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// Returns true when dbo.ExportImageData holds at least one row for the attribute type key,
        /// whatever its measurement values.
        /// </summary>
        public bool ImageColumnHasValue(Guid attributeTypeKey)
        {
            using (var connection = Database.Instance.GetConnection())
            using (var command = connection.Connection.CreateCommand())
            {
                command.CommandText = "select case when EXISTS(select 1 from dbo.ExportImageData where AttributeTypeKey = @attributeTypeKey) then 1 else 0 end";
                command.AddParameterWithValue("@attributeTypeKey", DbType.Guid, attributeTypeKey);
                return (int)(command.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// Streams every export row joined with its patient data, one page of pageSize rows per
        /// query. The method is an iterator: nothing runs until enumeration starts, and ending
        /// enumeration early disposes the reader, command and connection.
        /// </summary>
        public IEnumerable<IDataRecord> GetRecords(ClinicalExportType exportType)
        {
            var offset = 0;
            using (var connection = Database.Instance.GetConnection())
            {
                // Loop and load all the data using SQLs built in pagination support.
                while (true)
                {
                    // A fresh command for each page carries the new offset, while the one
                    // connection is reused for all pages.
                    using (var command = connection.Connection.CreateCommand())
                    {
                        command.CommandText = GetExportCommandText(exportType);
                        command.AddParameterWithValue("@offset", DbType.Int32, offset);
                        command.AddParameterWithValue("@rows", DbType.Int32, pageSize);
                        using (var reader = command.ExecuteReader())
                        {
                            var batchCount = 0;
                            while (reader.Read())
                            {
                                // The same reader object is yielded for every row. A caller must
                                // read the values it needs before advancing, because a kept record
                                // later points at a different row or a closed reader.
                                yield return reader;
                                batchCount++;
                            }

                            // A short page means the data is exhausted. With pageSize 1000 and
                            // 2500 rows, offsets 0 and 1000 return full pages and offset 2000
                            // returns 500, which ends the loop. With exactly 2000 rows, a third
                            // query returns 0 rows and ends it.
                            if (batchCount < pageSize)
                            {
                                break;
                            }
                            offset += batchCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both queries sort by a date with an id as tie-breaker, so consecutive OFFSET/FETCH pages
        /// follow one fixed order.
        /// </summary>
        private static string GetExportCommandText(ClinicalExportType exportType)
	    {
	        switch (exportType)
	        {
                case ClinicalExportType.Assessment:
	                return "select * from dbo.ExportAssessmentData ead inner join dbo.ExportPatientData epd on epd.patientId = ead.patientId order by ead.assessmentDate, ead.assessmentId offset @offset rows fetch next @rows rows only";
                case ClinicalExportType.Wound:
	                return @"SELECT  *
              FROM    dbo.ExportWoundStateData ewsd
                      INNER JOIN dbo.ExportPatientData epd ON ewsd.patientId = epd.patientId
              ORDER BY ewsd.woundStateDate, ewsd.woundStateId
              OFFSET @offset
              ROWS FETCH NEXT @rows ROWS ONLY";
                default:
	                throw new ArgumentOutOfRangeException(nameof(exportType), exportType, null);
	        }
	    }

	    /// <summary>
	    /// OBJECT_ID with type 'U' first checks that the user table exists, so a table that is
	    /// already gone is skipped without error. Each drop opens its own connection. A
	    /// SqlException is logged as a warning and swallowed, so the caller never sees it.
	    /// </summary>
	    private static async Task DeleteTemporaryTableAsync(string tableName, CancellationToken cancellationToken)
        {
            try
            {
                using (var connection = Database.Instance.GetConnection())
                using (var command = connection.Connection.CreateCommand())
                {
                    command.CommandText = "if OBJECT_ID('" + tableName + "', 'U') is not null drop table " + tableName;
	                await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
            catch (SqlException e)
            {
                Log.Warn("Error dropping temp table: '" + tableName + "'", e);
            }
        }

	    /// <summary>
	    /// Maps a database null to null instead of letting GetDouble fail on it.
	    /// </summary>
	    private static double? ReadDoubleOrNull(IDataRecord record, int index)
	    {
	        return record.IsDBNull(index) ? (double?)null : record.GetDouble(index);
	    }

        /// <summary>
        /// Same null mapping for the optional wound and baseline assessment ids.
        /// </summary>
        private static Guid? ReadGuidOrNull(IDataRecord record, int index)
        {
            return record.IsDBNull(index) ? (Guid?)null : record.GetGuid(index);
        }
    }
}
