/*
 * Reads and writes the organization-wide settings behind the admin API. Get copies the injected
 * OrganisationSettings object into a DTO, taking the support statement from the application
 * settings. Update validates a DTO, assigns its values onto that same injected object, writes the
 * support text to a file, and then persists everything through the static Save. The settings
 * object is changed in place, so any other holder of the same instance sees each value as soon as
 * it is assigned, even before Save runs.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Config;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Settings;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.OrganizationSettings
{
    public class OrganizationSettingsService : IOrganizationSettingsService
    {
        private readonly IOrganizationSettingsValidator validator;
        /// <summary>
        /// Settings instance that Get reads from and Update changes in place.
        /// </summary>
        private readonly Shared.Settings.OrganisationSettings orgSettings;
        /// <summary>
        /// Used only to write the support statement file in Update.
        /// </summary>
        private readonly IFileSystem fileSystem;
        private readonly IApplicationSettings appSettings;
        /// <summary>
        /// Supplies the path that the support statement text is written to.
        /// </summary>
        private readonly Shared.IDirectoryManager directoryManager;

        public OrganizationSettingsService(IOrganizationSettingsValidator validator, Shared.Settings.OrganisationSettings orgSettings, IFileSystem fileSystem, IApplicationSettings appSettings, Shared.IDirectoryManager directoryManager)
        {
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.orgSettings = orgSettings ?? throw new ArgumentNullException(nameof(orgSettings));
            this.appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
        }

        public IOperationResult<OrganizationSettingsDto> Get()
        {
            // The support text comes from the application settings, while Update writes it to the
            // directory manager's path. AxisMethod is cast back from the stored integer
            // ExtentMethod.
            OrganizationSettingsDto dto = new()
            {
                SupportText = appSettings.SupportStatement,
                DateTimeFormatSettings = orgSettings.DateTimeFormatSettings,
                WoundLabelFormat = orgSettings.WoundLabelFormat,
                ShowArea = orgSettings.ShowArea,
                ShowAreaReduction = orgSettings.ShowAreaReduction,
                ShowIslandArea = orgSettings.ShowIslandArea,
                ShowPerimeter = orgSettings.ShowPerimeter,
                ShowAxes = orgSettings.ShowAxes,
                ShowRulers = orgSettings.ShowRulers,
                ShowMaxDepth = orgSettings.ShowMaxDepth,
                ShowMeanDepth = orgSettings.ShowMeanDepth,
                ShowVolume = orgSettings.ShowVolume,
                AreaUnits = orgSettings.AreaUnits,
                DepthUnits = orgSettings.DepthUnits,
                LengthUnits = orgSettings.LengthUnits,
                VolumeUnits = orgSettings.VolumeUnits,
                AxisMethod = (Galtetec.Geometry.polygon.ExtentMethod)orgSettings.ExtentMethod,
                IgnoreIslandsInAreaCalculations = orgSettings.IgnoreIslandsInAreaCalculations,
                IgnoreIslandsInPerimeterCalculations = orgSettings.IgnoreIslandsInPerimeterCalculations,
                ExportImagesInPNGFileFormat = orgSettings.ExportImagesInPNGFileFormat,
                ReportPaperSize = orgSettings.ReportPaperSize,
                ReportFilenameUsesGuid = orgSettings.ReportFilenameUsesGuid,
                ReportFilenameFormat = orgSettings.ReportFilenameFormat,
                CsvExportDecimalPlaces = orgSettings.CsvExportDecimalPlaces,
                IncludeIdentifiersInCSVExport = orgSettings.IncludeIdentifiersInCSVExport,
                TouchIdEnabled = orgSettings.TouchIdEnabled,
                AllowPartialAnatomicalSiteSelection = orgSettings.AllowPartialAnatomicalSiteSelection,
                ConnectDatabaseBackupEnabled = orgSettings.ConnectDatabaseBackupEnabled,
                KeepDailyBackupsForDays = orgSettings.KeepDailyBackupsForDays,
                KeepWeeklyBackupsForWeeks = orgSettings.KeepWeeklyBackupsForWeeks
            };

            return OperationResult<OrganizationSettingsDto>.Ok(dto);
        }

        public IOperationResult<OrganizationSettingsDto> Update(OrganizationSettingsDto settings)
        {
            // A null DTO is rejected before the validator is consulted.
            if (settings == null)
            {
                return OperationResult<OrganizationSettingsDto>.Error(OperationStatus.InvalidParameters, "A OrganizationSettingsDto is required.");
            }

            // Any validator error stops the update before a field is changed or the file is
            // written.
            var errors = this.validator.CanUpdate(settings);
            if (errors.Any())
            {
                return OperationResult<OrganizationSettingsDto>.Error(OperationStatus.InvalidParameters, errors.ToArray());
            }

            // A fresh DateTimeFormatSettings is built from just the date and time formats; the DTO
            // must carry a non-null DateTimeFormatSettings by this point.
            DateTimeFormatSettings dateFormat = new()
            {
                DateFormat = settings.DateTimeFormatSettings.DateFormat,
                TimeFormat = settings.DateTimeFormatSettings.TimeFormat
            };

            this.orgSettings.DateTimeFormatSettings = dateFormat;
            this.orgSettings.WoundLabelFormat = settings.WoundLabelFormat;
            // The support text is written before the remaining fields are set. If this write
            // throws, the date and label formats are already changed in memory, while the later
            // fields and Save are skipped.
            this.fileSystem.File.WriteAllText(this.directoryManager.GetSupportStatementTextPath(), settings.SupportText);

            this.orgSettings.ShowArea = settings.ShowArea;
            this.orgSettings.ShowAreaReduction = settings.ShowAreaReduction;
            this.orgSettings.ShowIslandArea = settings.ShowIslandArea;
            this.orgSettings.ShowPerimeter = settings.ShowPerimeter;
            this.orgSettings.ShowAxes = settings.ShowAxes;
            this.orgSettings.ShowRulers = settings.ShowRulers;
            this.orgSettings.ShowMaxDepth = settings.ShowMaxDepth;
            this.orgSettings.ShowMeanDepth = settings.ShowMeanDepth;
            this.orgSettings.ShowVolume = settings.ShowVolume;

            this.orgSettings.AllowPartialAnatomicalSiteSelection = settings.AllowPartialAnatomicalSiteSelection;
            this.orgSettings.AreaUnits = settings.AreaUnits;
            this.orgSettings.DepthUnits = settings.DepthUnits;
            this.orgSettings.LengthUnits = settings.LengthUnits;
            this.orgSettings.VolumeUnits = settings.VolumeUnits;
            // The axis method is stored as its integer value, and Get casts it back to
            // ExtentMethod, so the two conversions must stay paired.
            this.orgSettings.ExtentMethod = (int)settings.AxisMethod;
            this.orgSettings.IgnoreIslandsInAreaCalculations = settings.IgnoreIslandsInAreaCalculations;
            this.orgSettings.IgnoreIslandsInPerimeterCalculations = settings.IgnoreIslandsInPerimeterCalculations;

            this.orgSettings.ExportImagesInPNGFileFormat = settings.ExportImagesInPNGFileFormat;
            this.orgSettings.ReportFilenameUsesGuid = settings.ReportFilenameUsesGuid;
            this.orgSettings.ReportFilenameFormat = settings.ReportFilenameFormat;
            this.orgSettings.CsvExportDecimalPlaces = settings.CsvExportDecimalPlaces;
            this.orgSettings.IncludeIdentifiersInCSVExport = settings.IncludeIdentifiersInCSVExport;
            this.orgSettings.ReportPaperSize = settings.ReportPaperSize;

            this.orgSettings.TouchIdEnabled = settings.TouchIdEnabled;
            this.orgSettings.ConnectDatabaseBackupEnabled = settings.ConnectDatabaseBackupEnabled;
            this.orgSettings.KeepDailyBackupsForDays = settings.KeepDailyBackupsForDays;
            this.orgSettings.KeepWeeklyBackupsForWeeks = settings.KeepWeeklyBackupsForWeeks;

            // Save is static and is called without the injected instance, once every field has
            // been assigned.
            Shared.Settings.OrganisationSettings.Save();

            // The incoming DTO is returned as the result, not a fresh read of the saved settings.
            return OperationResult<OrganizationSettingsDto>.Ok(settings);
        }
    }
}
