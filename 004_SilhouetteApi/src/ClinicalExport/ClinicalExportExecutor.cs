/*
 * Runs one clinical export end to end. A database procedure first generates the export's data. The
 * provider for the export type then supplies the columns, and one columns object drives both the
 * header row and every record row, keeping each value under its header. The CSV is written under a
 * new Guid file name, which is returned. Cleanup of the generated data runs in a finally block,
 * whether the export succeeds, fails or is cancelled. For assessment-note exports each row also
 * loads that assessment's measurements for the image measurement columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CsvHelper;
using log4net;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportExecutor : IClinicalExportExecutor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClinicalExportExecutor));

        private readonly IClinicalExportDataRepository dataRepository;

        private readonly IClinicalExportProviderFactory clinicalExportProviderFactory;

        private readonly IClinicalExportCsvWriterFactory csvWriterFactory;

        private readonly OrganisationSettings organisationSettings;

        public ClinicalExportExecutor(
            IClinicalExportDataRepository clinicalExportDataRepository,
            IClinicalExportCsvWriterFactory csvWriterFactory,
            IClinicalExportProviderFactory clinicalExportProviderFactory,
            OrganisationSettings organisationSettings)
        {
            this.dataRepository = clinicalExportDataRepository ?? throw new ArgumentNullException(nameof(clinicalExportDataRepository));
            this.csvWriterFactory = csvWriterFactory ?? throw new ArgumentNullException(nameof(csvWriterFactory));
            this.clinicalExportProviderFactory = clinicalExportProviderFactory ?? throw new ArgumentNullException(nameof(clinicalExportProviderFactory));
            this.organisationSettings = organisationSettings ?? throw new ArgumentNullException(nameof(organisationSettings));
        }

        public async Task<string> RunExport(Silhouette.DataAccess.Domain.ClinicalExport clinicalExport, CancellationToken cancellationToken)
        {
            if (clinicalExport == null)
            {
                throw new ArgumentNullException(nameof(clinicalExport));
            }

            // Checked before any database work starts, so a cancelled request leaves nothing that
            // needs cleanup beyond the finally block.
            cancellationToken.ThrowIfCancellationRequested();

            Log.Info("Starting clinical export");
            var exportTimer = new StopwatchWrapper("Clinical export", Log);

            try
            {
                // Must complete before columns and records are read. CleanupAsync in the finally
                // block follows it even if it throws.
                await this.dataRepository.RunGenerationProcedureAsync(clinicalExport.Id, clinicalExport.Type, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                exportTimer.LogLapTime("Database procedure");

                var exportColumns = this.clinicalExportProviderFactory.GetColumnsProvider(clinicalExport.ExportType).GetColumns(clinicalExport.AssessmentTypeVersionId);
                exportTimer.LogLapTime("Calculated columns");

                // A fresh Guid name keeps each export's file distinct within the export directory.
                var filename = $"{Guid.NewGuid()}.csv";

                // The using declaration's scope is the try block, so the writer is disposed before
                // the finally block's cleanup runs.
                using var writer = this.csvWriterFactory.Create(filename);

                await WriteHeaders(writer, exportColumns).ConfigureAwait(false);

                await this.WriteRecords(clinicalExport.ExportType, writer, exportColumns, cancellationToken).ConfigureAwait(false);
                exportTimer.LogLapTime("CSV file writing");

                return filename;
            }
            finally
            {
                // Cleanup does not take the export token, so a cancelled export still removes
                // generated data.
                try
                {
                    await this.dataRepository.CleanupAsync(CancellationToken.None);
                }
                finally
                {
                    // The nested finally disposes the timer even if cleanup throws.
                    exportTimer.Dispose();
                }
            }
        }

        private static async Task WriteHeaders(IWriter writer, IEnumerable<IClinicalExportColumn> exportColumns)
        {
            foreach (var column in exportColumns)
            {
                writer.WriteField(column.ExportColumnName);
            }

            await writer.NextRecordAsync().ConfigureAwait(false);
        }

        private async Task WriteRecords(Silhouette.DataAccess.Export.ClinicalExportType exportType, IWriter writer, IReadOnlyCollection<IClinicalExportColumn> exportColumns, CancellationToken cancellationToken)
        {
            // The AssessmentId ordinal is looked up once, on the first record, and only for
            // assessment-note exports. For any other type it stays null, so no measurements are
            // loaded.
            int? assessmentIdIndex = null;

            var records = this.dataRepository.GetRecords(exportType);

            foreach (var record in records)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (assessmentIdIndex == null && exportType == Silhouette.DataAccess.Export.ClinicalExportType.AssessmentNote)
                {
                    assessmentIdIndex = record.GetOrdinal("AssessmentId");
                }

                Guid? assessmentId = assessmentIdIndex == null ? null : record.GetGuid((int)assessmentIdIndex);

                // One measurement query per row, using the organisation's island and area-unit
                // settings. Rows without an assessment id pass null to every column.
                IReadOnlyList<ClinicalExportMeasurement> measurements = assessmentId == null ? null : this.dataRepository.GetMeasurements((Guid)assessmentId, this.organisationSettings.IgnoreIslandsInAreaCalculations, this.organisationSettings.AreaUnits);

                foreach (var column in exportColumns)
                {
                    // Each column reads its own source field, or the measurement list for image
                    // columns, in the same order as the headers.
                    string value = column.ReadAndConvert(record, measurements);

                    writer.WriteField(value);
                }

                await writer.NextRecordAsync().ConfigureAwait(false);
            }
        }
    }
}
