using System;
using System.Data;
using System.Globalization;
using System.Linq;
using log4net;
using NodaTime;
using NodaTime.Extensions;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Measurements;
using Silhouette.Shared.Util;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Repositories;
using Silhouette.DataAccess.Domain;
using System.Collections.Generic;

namespace Silhouette.Api.ClinicalExport
{
    /// <summary>
    /// Factory methods for export columns. Every column turns a database null into an empty string
    /// and uses the invariant culture by default, so the CSV output does not depend on server
    /// locale.
    /// </summary>
    public static class ClinicalExportColumn
    {
        /// <summary>
        /// Create an integer column.
        /// If there is no conversion function, defaults to converting the int to its string value.
        /// </summary>
        public static IClinicalExportColumn Int(string dbColumnName, string exportColumnName, Converter<int, string> convertValue = null)
        {
            var readValue = new ClinicalExportColumn<int>.Reader(Read.Int);

            // Invariant formatting keeps the digits free of locale group separators. For example,
            // 1234 is always written as "1234".
            var convert = convertValue ?? (x => x.ToString(CultureInfo.InvariantCulture));

            return new ClinicalExportColumn<int>(dbColumnName, exportColumnName, readValue, convert);
        }

        /// <summary>
        /// Create a guid column
        /// If there is no conversion function, defaults to converting the guid to its string value.
        /// </summary>
        public static IClinicalExportColumn Guid(string dbColumnName, string exportColumnName, Converter<Guid, string> convertValue = null)
        {
            var readValue = new ClinicalExportColumn<Guid>.Reader(Read.Guid);

            var convert = convertValue ?? (x => x.ToString());

            return new ClinicalExportColumn<Guid>(dbColumnName, exportColumnName, readValue, convert);
        }

        /// <summary>
        /// Create a string column
        /// If there is no conversion function, no conversion occurs.
        /// </summary>
        public static IClinicalExportColumn String(string dbColumnName, string exportColumnName, Converter<string, string> convertValue = null)
        {
            return new ClinicalExportColumn<string>(dbColumnName, exportColumnName, Read.String,convertValue ?? Defines.Identity);
        }

        /// <summary>
        /// Create a boolean column
        /// If there is no conversion function, defaults to converting the bool to its string value.
        /// </summary>
        public static IClinicalExportColumn Boolean(string dbColumnName, string exportColumnName, Converter<bool, string> convertValue = null)
        {
            return new ClinicalExportColumn<bool>(dbColumnName, exportColumnName, Read.Boolean, convertValue ?? Convert.Boolean);
        }

        /// <summary>
        /// Create a datetime column
        /// If there is no conversion function, defaults to Convert.OffsetDateTime
        /// </summary>
        public static IClinicalExportColumn DateTimeOffset(string dbColumnName, string exportColumnName, Converter<OffsetDateTime, string> convertValue = null)
        {
            return new ClinicalExportColumn<OffsetDateTime>(dbColumnName, exportColumnName, Read.DateTimeOffset, convertValue ?? Convert.OffsetDateTime);
        }

        /// <summary>
        /// Creates a column that converts the upload DB column to a zoned datetime string
        /// </summary>
        public static IClinicalExportColumn ZonedDateTimeColumn(string dbColumnName, string exportColumnName, string timeZoneColumnName)
        {
            return new ClinicalExportZonedDateTimeColumn(dbColumnName, exportColumnName, timeZoneColumnName);
        }

        /// <summary>
        /// Create a date column
        /// If there is no conversion function, defaults to Convert.Date
        /// </summary>
        public static IClinicalExportColumn Date(string dbColumnName, string exportColumnName, Converter<LocalDate, string> convertValue = null)
        {
            return new ClinicalExportColumn<LocalDate>(dbColumnName, exportColumnName, Read.Date, convertValue ?? Convert.Date);
        }

        /// <summary>
        /// Creates a column which is based on the value of a measurement with the specified attribute type, and a conversion function.
        /// Intended for constructing measurement columns when running the export on a specific assessment type
        /// </summary>
        public static IClinicalExportColumn Measurement(AttributeType attributeType, string exportColumnName, Converter<ClinicalExportMeasurement, string> readAndFormatMeasurement)
        {
            return new ClinicalExportMeasurementColumn(attributeType, exportColumnName, readAndFormatMeasurement);
        }

        public static class Read
        {
            public static string String(IDataRecord record, int index) { return record.GetString(index); }
            public static int Int(IDataRecord record, int index) { return record.GetInt32(index); }
            public static Guid Guid(IDataRecord record, int index) { return record.GetGuid(index); }
            public static bool Boolean(IDataRecord record, int index) { return record.GetBoolean(index); }
            /// <summary>
            /// Keeps the stored offset. The instant is not converted to another zone here.
            /// </summary>
            public static OffsetDateTime DateTimeOffset(IDataRecord record, int index) { return OffsetDateTime.FromDateTimeOffset(record.GetDateTimeOffset(index)); }
            /// <summary>
            /// Drops the time of day and keeps only the calendar date of the stored value.
            /// </summary>
            public static LocalDate Date(IDataRecord record, int index) { return LocalDate.FromDateTime(record.GetDateTime(index)); }
        }

        public static class Convert
        {
            public static string Date(LocalDate dt)
            {
                // ISO-style date. For example, 29 July 2024 becomes "2024-07-29".
                return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }

            public static string OffsetDateTime(OffsetDateTime dt)
            {
                // NodaTime's general pattern writes the local date and time together with the
                // offset.
                return dt.ToString("G", CultureInfo.InvariantCulture);
            }

            public static string Boolean(bool value)
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Converts text note values in the form "yyyy/MM/dd HH:mm:ss" to a date-only string.
            /// For example, "2024/07/29 07:29:00" becomes "2024-07-29". Empty input throws, and any
            /// other format throws FormatException.
            /// </summary>
            public static string NoteDate(string dbValue)
            {
                if (string.IsNullOrEmpty(dbValue))
                {
                    throw new ArgumentException($"Value was not provided", nameof(dbValue));
                }

                //DateTime format: "yyyy/MM/dd HH:mm:ss"
                if (DateTime.TryParseExact(dbValue, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    return Date(LocalDate.FromDateTime(date));
                }
                else
                {
                    throw new FormatException($"Database value was not in expected format for datetime: '{dbValue}'");
                }
            }

            /// <summary>
            /// bool.TryParse accepts "true" and "false" in any letter case, so "TRUE" becomes
            /// "Yes". Other text throws.
            /// </summary>
            public static string NoteBoolean(string dbValue)
            {
                if (string.IsNullOrEmpty(dbValue))
                {
                    throw new ArgumentException($"Value was not provided", nameof(dbValue));
                }

                if (bool.TryParse(dbValue, out var boolValue))
                {
                    return boolValue ? "Yes" : "No";
                }
                else
                {
                    throw new FormatException($"Database value was not in expected format for boolean: '{dbValue}'");
                }
            }

            /// <summary>
            /// Empty input throws, rather than producing a blank cell.
            /// </summary>
            public static string NoteSourceList(string dbValue)
            {
                if (string.IsNullOrEmpty(dbValue))
                {
                    throw new ArgumentException($"Value was not provided", nameof(dbValue));
                }

                return LookupNoteValue.FromDatabaseValue(dbValue).GetDisplayString();
            }
        }
    }

    /// <summary>
    /// A special ClinicalExport column that converts a DateTimeOffset into a local time
    /// based on the time zone ID from a different column
    /// </summary>
    public sealed class ClinicalExportZonedDateTimeColumn : IClinicalExportColumn
    {
        /// <summary>
        /// The two ordinals are cached from the first record read, so an instance must only be used
        /// with records of one shape.
        /// </summary>
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ClinicalExportZonedDateTimeColumn));
        private readonly string dbColumnName;
        private readonly string timeZoneColumnName;
        private int dbColumnIndex = -1;
        private int timeZoneIdIndex = -1;

        public ClinicalExportZonedDateTimeColumn(string dbColumnName, string exportColumnName, string timeZoneColumnName)
        {
            if (dbColumnName == null) { throw new ArgumentNullException(nameof(dbColumnName)); }
            if (exportColumnName == null) { throw new ArgumentNullException(nameof(exportColumnName)); }
            if (timeZoneColumnName == null) { throw new ArgumentNullException(nameof(timeZoneColumnName)); }

            this.dbColumnName = dbColumnName;
            this.timeZoneColumnName = timeZoneColumnName;
            ExportColumnName = exportColumnName;
        }

        public string ExportColumnName { get; }

        public string ReadAndConvert(IDataRecord record, IReadOnlyList<ClinicalExportMeasurement> measurements)
        {
            // A negative value means the ordinal has not been resolved yet.
            dbColumnIndex = dbColumnIndex < 0 ? record.GetOrdinal(dbColumnName) : dbColumnIndex;
            var dbValue = record.GetValue(dbColumnIndex);
            // A null upload time gives an empty cell, and in that case the time zone column is
            // never read.
            if (dbValue == DBNull.Value || dbValue == null)
            {
                return string.Empty;
            }

            // We want to get the timezone from a different column so we have to explicitly get the value like here.
            timeZoneIdIndex = timeZoneIdIndex < 0 ? record.GetOrdinal(timeZoneColumnName) : timeZoneIdIndex;
            // GetString throws if the time zone column is null for a row that has a timestamp.
            string timeZoneId = record.GetString(timeZoneIdIndex);

            // Get the timezone. sometimes the timezone in the DB is from an old version, and we
            // need to use GetZoneOrNull instead of TryGetZone
            var timeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(timeZoneId);
            // An unknown time zone ID gives an empty cell for this row instead of failing the
            // whole export.
            if (timeZone == null)
            {
                // Log but still output a blank row to the export
                Log.Warn($"Timezone is null. It's calculated based on timeZoneId '{timeZoneId}' from column '{dbColumnName}'.");

                return string.Empty;
            }
            
            // The unboxing cast requires the database column to be a DateTimeOffset. A DateTime
            // value would throw InvalidCastException.
            var zonedTime = ((DateTimeOffset)dbValue).ToInstant().InZone(timeZone);

            // Convert the zoned date to an OffsetDateTime, which represents the zoned time in local time.
            // For example, convert:
            // 2024-07-29 07:29:00 [Pacific/Auckland]
            // to:
            // 2024-07-29 07:29:00 +12 (as per clinic timezone)
            var convertedToLocalTime = zonedTime.ToOffsetDateTime().ToString("G", CultureInfo.InvariantCulture);

            return convertedToLocalTime;
        }

        public bool HasData(IClinicalExportDataRepository dataRepository, bool woundExport)
        {
            throw new NotSupportedException("Currently this has not been implemented");
        }
    }
    /// <summary>
    /// Unlike the other columns, this one takes its value from the measurement list rather than
    /// from the data record.
    /// </summary>
    public sealed class ClinicalExportMeasurementColumn : IClinicalExportColumn
    {
        private readonly AttributeType attributeType;
        private readonly Converter<ClinicalExportMeasurement, string> readAndFormatMeasurement;

        public ClinicalExportMeasurementColumn(AttributeType attributeType, string exportColumnName, Converter<ClinicalExportMeasurement, string> readAndFormatMeasurement)
        {
            this.attributeType = attributeType ?? throw new ArgumentNullException(nameof(attributeType));
            this.readAndFormatMeasurement = readAndFormatMeasurement ?? throw new ArgumentNullException(nameof(readAndFormatMeasurement));
            ExportColumnName = exportColumnName ?? throw new ArgumentNullException(nameof(exportColumnName));
        }
        
        public string ExportColumnName { get; }

        /// <summary>
        /// Reads the single measurement in <paramref name="measurements"/> whose attribute type key matches the attribute type of this column,
        /// and then uses the read and conversion functions provided at construction time to convert it.
        /// </summary>
        public string ReadAndConvert(IDataRecord record, IReadOnlyList<ClinicalExportMeasurement> measurements)
        {
            if (measurements == null) { throw new ArgumentNullException(nameof(measurements)); }

            // SingleOrDefault throws if two measurements share the same attribute type key, so at
            // most one measurement per key is expected in each row's list.
            var measurement = measurements.SingleOrDefault(x => x.AttributeTypeKey == attributeType.AttributeTypeKey);
            if (measurement == null)
            {
                return string.Empty;
            }

            var result = readAndFormatMeasurement(measurement);

            // A null result from the converter becomes an empty cell.
            return !string.IsNullOrEmpty(result) ? result : string.Empty;
        }

        /// <summary>
        /// Checks the export dataset to see if this column has any data fields that are not NULL.
        /// </summary>
        public bool HasData(IClinicalExportDataRepository dataRepository, bool woundExport)
        {
            return dataRepository.ImageColumnHasValue(attributeType.AttributeTypeKey);
        }
    }
    /// <summary>
    /// Reads one typed value with the given reader, then formats it with the converter. The column
    /// ordinal is cached after the first record, so all records must share one layout.
    /// </summary>
    public sealed class ClinicalExportColumn<T> : IClinicalExportColumn
    {
        public delegate T Reader(IDataRecord record, int index);

        private readonly string databaseColumnName;
        private readonly Reader readValue;
        private readonly Converter<T, string> convertValue;
        private int? columnIndex;

        public ClinicalExportColumn(string databaseColumnName, string exportColumnName, Reader readValue, Converter<T, string> convertValue)
        {
            this.databaseColumnName = databaseColumnName ?? throw new ArgumentNullException(nameof(databaseColumnName));
            this.readValue = readValue ?? throw new ArgumentNullException(nameof(readValue));
            this.convertValue = convertValue ?? throw new ArgumentNullException(nameof(convertValue));
            ExportColumnName = exportColumnName ?? throw new ArgumentNullException(nameof(exportColumnName));
        }

        public string ExportColumnName { get; }

        public string ReadAndConvert(IDataRecord record, IReadOnlyList<ClinicalExportMeasurement> measurements)
        {
            if (record == null) { throw new ArgumentNullException(nameof(record)); }

            var index = GetIndex(record);
            // The null check must come before readValue, because the typed IDataRecord getters
            // throw on DBNull.
            if (record.IsDBNull(index))
            {
                return string.Empty;
            }

            var value = readValue(record, index);
            var result = convertValue(value);

            // A converter that returns null produces an empty cell rather than a null.
            return !string.IsNullOrEmpty(result) ? result : string.Empty;
        }

        /// <summary>
        /// Checks the export dataset to see if this column has any data fields with content.
        /// </summary>
        public bool HasData(IClinicalExportDataRepository dataRepository, bool woundExport)
        {
            return dataRepository.NoteColumnHasValue(databaseColumnName, woundExport);
        }

        private int GetIndex(IDataRecord record)
        {
            if (!columnIndex.HasValue)
            {
                columnIndex = record.GetOrdinal(databaseColumnName);
            }
            return columnIndex.Value;
        }
    }
}
