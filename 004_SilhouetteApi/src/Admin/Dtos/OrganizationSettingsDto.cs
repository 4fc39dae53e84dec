/*
 * Carries organization-wide settings for display, measurement units, reports, exports, backups and
 * Touch ID as one validated request body.
 */
using System.ComponentModel.DataAnnotations;
using static Galtetec.Geometry.polygon;
using Silhouette.Common;
using Silhouette.Common.Settings;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.Admin.Dtos
{
    public class OrganizationSettingsDto
    {
        /// <summary>
        /// SupportText has no Required attribute, so it may be null.
        /// </summary>
        public string SupportText { get; set; }

        /// <summary>
        /// On a reference type like this settings object, Required rejects a null value.
        /// </summary>
        [Required]
        public DateTimeFormatSettings DateTimeFormatSettings { get; set; }

        [Required]
        public WoundLabelFormat WoundLabelFormat { get; set; }

        [Required]
        public bool AllowPartialAnatomicalSiteSelection { get; set; }

        [Required]
        public bool ShowArea { get; set; }

        [Required]
        public bool ShowAreaReduction { get; set; }

        [Required]
        public bool ShowIslandArea { get; set; }

        [Required]
        public bool ShowPerimeter { get; set; }

        [Required]
        public bool ShowAxes { get; set; }

        [Required]
        public bool ShowRulers { get; set; }

        [Required]
        public bool ShowMaxDepth { get; set; }

        [Required]
        public bool ShowMeanDepth { get; set; }

        [Required]
        public bool ShowVolume { get; set; }

        [Required]
        public MeasurementUnit AreaUnits { get; set; }

        [Required]
        public MeasurementUnit DepthUnits { get; set; }

        [Required]
        public MeasurementUnit LengthUnits { get; set; }

        [Required]
        public MeasurementUnit VolumeUnits { get; set; }

        [Required]
        public ExtentMethod AxisMethod { get; set; }

        /// <summary>
        /// The two island flags are independent, so islands can be ignored for area while still
        /// counted for perimeter, or the reverse.
        /// </summary>
        [Required]
        public bool IgnoreIslandsInAreaCalculations { get; set; }

        [Required]
        public bool IgnoreIslandsInPerimeterCalculations { get; set; }

        [Required]
        public bool ExportImagesInPNGFileFormat { get; set; }

        [Required]
        public ReportPaperSize ReportPaperSize { get; set; }

        [Required]
        public bool ReportFilenameUsesGuid { get; set; }

        /// <summary>
        /// Unlike most of its neighbours, ReportFilenameFormat is not Required, so null passes
        /// validation.
        /// </summary>
        public string ReportFilenameFormat { get; set; }

        [Required]
        public CSVExportDecimalPlaces CsvExportDecimalPlaces { get; set; }

        [Required]
        public bool IncludeIdentifiersInCSVExport { get; set; }

        [Required]
        public bool ConnectDatabaseBackupEnabled { get; set; }

        /// <summary>
        /// Range is inclusive: 1 through 14 passes, while 0 or 15 fails validation.
        /// </summary>
        [Required]
        [Range(1, 14)]
        public int KeepDailyBackupsForDays { get; set; }

        /// <summary>
        /// Weekly retention accepts 0, unlike the daily minimum of 1; 30 passes and 31 fails.
        /// </summary>
        [Required]
        [Range(0, 30)]
        public int KeepWeeklyBackupsForWeeks { get; set; }

        [Required]
        public bool TouchIdEnabled { get; set; }
    }
}
