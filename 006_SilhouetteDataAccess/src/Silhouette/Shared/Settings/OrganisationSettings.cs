using System;
using System.IO;
using System.Xml.Serialization;
using Silhouette.Common;
using Silhouette.Common.Settings;
using Silhouette.Processing.BoundaryDetection;

namespace Silhouette.Shared.Settings
{
    /// <summary>
    /// The organisation's display, measurement, report and backup settings, kept as XML in the
    /// file at SettingsFilePath. Instance holds the settings last read; Reload reads the file
    /// again and Save writes Instance back to it.
    /// </summary>
    [XmlRoot("OrganisationSettings")]
    public class OrganisationSettings
    {
        private static readonly object SyncRoot = new object();
        private static OrganisationSettings instance;

        /// <summary>
        /// The settings file. Changing it takes effect on the next Reload.
        /// </summary>
        public static string SettingsFilePath { get; set; }

        public static OrganisationSettings Instance
        {
            get
            {
                lock (SyncRoot)
                {
                    return instance ?? (instance = Load(SettingsFilePath));
                }
            }
        }

        /// <summary>
        /// Reads the settings file again. A missing file gives the default settings.
        /// </summary>
        public static void Reload()
        {
            lock (SyncRoot)
            {
                instance = Load(SettingsFilePath);
            }
        }

        /// <summary>
        /// Writes the current settings to the settings file.
        /// </summary>
        public static void Save()
        {
            lock (SyncRoot)
            {
                if (string.IsNullOrEmpty(SettingsFilePath))
                {
                    throw new InvalidOperationException("OrganisationSettings.SettingsFilePath is not set.");
                }

                string directory = Path.GetDirectoryName(Path.GetFullPath(SettingsFilePath));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var serializer = new XmlSerializer(typeof(OrganisationSettings));
                using (var stream = new FileStream(SettingsFilePath, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(stream, Instance);
                }
            }
        }

        private static OrganisationSettings Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new OrganisationSettings();
            }

            var serializer = new XmlSerializer(typeof(OrganisationSettings));
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return (OrganisationSettings)serializer.Deserialize(stream);
            }
        }

        public DateTimeFormatSettings DateTimeFormatSettings { get; set; } = new DateTimeFormatSettings
        {
            DateFormat = Common.Settings.DateFormat.DayMonthYear,
            TimeFormat = TimeFormat.HoursMinutes_24hour
        };

        public WoundLabelFormat WoundLabelFormat { get; set; } = WoundLabelFormat.Alphabetical;

        public bool AllowPartialAnatomicalSiteSelection { get; set; }

        public bool ShowArea { get; set; } = true;
        public bool ShowAreaReduction { get; set; } = true;
        public bool ShowIslandArea { get; set; } = true;
        public bool ShowPerimeter { get; set; } = true;
        public bool ShowAxes { get; set; } = true;
        public bool ShowRulers { get; set; } = true;
        public bool ShowMaxDepth { get; set; } = true;
        public bool ShowMeanDepth { get; set; } = true;
        public bool ShowVolume { get; set; } = true;

        public MeasurementUnit AreaUnits { get; set; } = MeasurementUnit.cmSqr;
        public MeasurementUnit DepthUnits { get; set; } = MeasurementUnit.mm;
        public MeasurementUnit LengthUnits { get; set; } = MeasurementUnit.cm;
        public MeasurementUnit VolumeUnits { get; set; } = MeasurementUnit.cmCubed;

        /// <summary>
        /// How wound axes are measured, as the number of a Galtetec.Geometry.polygon.ExtentMethod.
        /// </summary>
        public int ExtentMethod { get; set; }

        public bool IgnoreIslandsInAreaCalculations { get; set; }
        public bool IgnoreIslandsInPerimeterCalculations { get; set; }

        public bool ExportImagesInPNGFileFormat { get; set; }

        public ReportPaperSize ReportPaperSize { get; set; } = ReportPaperSize.A4;
        public bool ReportFilenameUsesGuid { get; set; }
        public string ReportFilenameFormat { get; set; }

        public CSVExportDecimalPlaces CsvExportDecimalPlaces { get; set; } = CSVExportDecimalPlaces.RespectMeasurementUnits;
        public bool IncludeIdentifiersInCSVExport { get; set; }

        public bool TouchIdEnabled { get; set; }

        public bool ConnectDatabaseBackupEnabled { get; set; }
        public int KeepDailyBackupsForDays { get; set; } = 7;
        public int KeepWeeklyBackupsForWeeks { get; set; } = 4;

        public bool SequentialGuids { get; set; }

        public FlickerFrequency FlickerFrequency { get; set; } = FlickerFrequency.Auto;
        public bool CorrectHotPixels { get; set; }

        /// <summary>
        /// The organisation's tuning of the automatic (DFU) boundary detection; null when none is
        /// configured, and the detector's defaults apply.
        /// </summary>
        public DFUSettings AutomaticBoundaryDetectionSettings { get; set; }

        /// <summary>
        /// The .NET date format string for DateTimeFormatSettings.
        /// </summary>
        [XmlIgnore]
        public string DateFormat
        {
            get
            {
                switch (DateTimeFormatSettings?.DateFormat)
                {
                    case Common.Settings.DateFormat.YearMonthDay: return "yyyy/MM/dd";
                    case Common.Settings.DateFormat.MonthDayYear: return "MM/dd/yyyy";
                    default: return "dd/MM/yyyy";
                }
            }
        }

        /// <summary>
        /// The .NET date and time format string for DateTimeFormatSettings.
        /// </summary>
        [XmlIgnore]
        public string DateTimeFormat
        {
            get
            {
                switch (DateTimeFormatSettings?.TimeFormat)
                {
                    case TimeFormat.HoursMinutes_12hour: return DateFormat + " h:mm tt";
                    case TimeFormat.HoursMinutesSeconds_12hour: return DateFormat + " h:mm:ss tt";
                    case TimeFormat.HoursMinutesSeconds_24hour: return DateFormat + " HH:mm:ss";
                    default: return DateFormat + " HH:mm";
                }
            }
        }

        [XmlIgnore]
        public string ReportDateFormat => DateFormat;

        [XmlIgnore]
        public string ReportDateTimeFormat => DateTimeFormat;

        /// <summary>
        /// DateTimeFormat with the characters a file name can't hold replaced by '-'.
        /// </summary>
        [XmlIgnore]
        public string DateTimeFormatForFilenames => DateTimeFormat.Replace('/', '-').Replace(':', '-');
    }
}
