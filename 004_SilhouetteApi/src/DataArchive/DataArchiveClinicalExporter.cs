using Silhouette.Api.ClinicalExport;
using Silhouette.Api.Config;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;

namespace Silhouette.Api.DataArchive
{
    public class DataArchiveClinicalExporter : IDataArchiveClinicalExporter
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DataArchiveClinicalExporter));

        private readonly IClinicalExportExecutor clinicalExportExecutor;

        private readonly IClinicalExportRepository clinicalExportRepository;

        private readonly IFileSystem fileSystem;

        private readonly IApplicationSettings applicationSettings;

        public DataArchiveClinicalExporter(IClinicalExportExecutor clinicalExportExecutor, IClinicalExportRepository clinicalExportRepository, IFileSystem fileSystem, IApplicationSettings applicationSettings)
        {
            this.clinicalExportExecutor = clinicalExportExecutor ?? throw new ArgumentNullException(nameof(clinicalExportExecutor));
            this.clinicalExportRepository = clinicalExportRepository ?? throw new ArgumentNullException(nameof(clinicalExportRepository));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        /// <summary>
        /// Returns one user-facing message per version that failed, so an empty collection means
        /// every version was exported and moved.
        /// </summary>
        public async Task<IReadOnlyCollection<string>> ExportAssessmentTypes(DataAccess.Domain.DataArchive dataArchive, 
            List<Guid> unitIds, IReadOnlyList<AssessmentTypeVersion> assessmentTypeVersions, System.Threading.CancellationToken cancellationToken)
        {
            if (dataArchive is null)
            {
                throw new ArgumentNullException(nameof(dataArchive));
            }

            var errors = new List<string>();

            foreach (var assessmentTypeVersion in assessmentTypeVersions)
            {
                // Checked before each version's export record is created, so a cancellation
                // between versions stops before any further record is created.
                cancellationToken.ThrowIfCancellationRequested();
                // The wound state assessment type is exported with its own export type; every
                // other version uses the generic assessment type export.
                var exportType = assessmentTypeVersion.AssessmentTypeId == DataAccess.WoundStateConstants.WoundStateAssessmentTypeId 
                    ? DataAccess.Export.ClinicalExportType.WoundState 
                    : DataAccess.Export.ClinicalExportType.AssessmentType;

                // Each version gets a fresh export record, attributed to the user who created the
                // archive and scoped to the given unit ids.
                var clinicalExport  = clinicalExportRepository.CreateClinicalExport(dataArchive.CreatedByUserId, 
                    exportType,
                    assessmentTypeVersion.Id,
                    null,
                    null,
                    null,
                    unitIds,
                    true);

                try
                {
                    await Export(dataArchive, clinicalExport, assessmentTypeVersion.Name, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so that a cancellation ends the archive run instead of being
                    // recorded as one more per-type error.
                    throw;
                }
                catch (Exception ex)
                {
                    // The full exception goes only to the log; the returned message carries the
                    // type name and id and points the user to the log file.
                    Log.Error($"Failed to export assessment type '{assessmentTypeVersion.Name}' Id: '{assessmentTypeVersion.Id}'.",
                                        ex);
                    errors.Add($"Failed to export assessment type '{assessmentTypeVersion.Name}' Id: '{assessmentTypeVersion.Id}'. " +
                        $"Please refer to the SilhouetteCentral log file for more information.");
                }
            }

            return errors;
        }

        /// <summary>
        /// Runs a single export and moves its output, throwing on any failure so that
        /// ExportAssessmentTypes can record it against the version.
        /// </summary>
        private async Task Export(DataAccess.Domain.DataArchive dataArchive, DataAccess.Domain.ClinicalExport clinicalExport, string fileName, System.Threading.CancellationToken cancellationToken)
        {
            var filePath = await clinicalExportExecutor.RunExport(clinicalExport, cancellationToken);

            // The file would have been exported to the Silhouette Central folder.
            // Now move it to the data archive folder.
            // Change the name to the name of the assessment type.
            var sourcePath = fileSystem.Path.Combine(applicationSettings.GetClinicalExportDirectory(), filePath);
            // The file is named from the cleaned assessment type name, an underscore and the
            // archive name. For example, type "Pain" in archive "Q1" becomes "Pain_Q1.csv".
            var destinationPath = fileSystem.Path.Combine(dataArchive.OutputFilePath, DataArchiveTaskUtil.ReplaceInvalidCharacters(fileName) + "_" + dataArchive.Name + ".csv");
            // File.Move without overwrite throws if the destination already exists, for example
            // when two versions share a name; the caller then records that as an error.
            fileSystem.File.Move(sourcePath, destinationPath);
        }
    }
}
